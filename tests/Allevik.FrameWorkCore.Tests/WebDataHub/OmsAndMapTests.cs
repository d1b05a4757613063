/*
 * Runs Qt2Api against a local OmsServer started at the configured OMS URL, and BaiduApi against a
 * local BaiduMapServer. Tokens are cached per user: a second Qt2Api for the same user reuses the
 * token, while another user gets a new one. After a logout, the first call of that user fails with
 * 505 and the next call succeeds again.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.Utility;
using Allevik.Stubs;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.WebDataHub
{
    public class OmsAndMapTests
    {
        /// <summary>
        /// A GUID in the user id keeps each test's user, and so its cached token, apart from the
        /// others.
        /// </summary>
        private static DTO_LOGIN_USER_INFO User() => new DTO_LOGIN_USER_INFO { UserID = "oms" + Guid.NewGuid().ToString("N"), TTID = "oms", LANG = "zh-CN" };

        [Fact]
        public void Qt2ApiCachesTokenPerUserCallsUploadsDownloadsAndLogsOut()
        {
            var oms = OmsServer.Start(AllevikFrameWorkCoreConfig.GetApiUrl("OMS"));
            oms.Map("Calc/Sum", v => JsonSerializer.Deserialize<int[]>(v).Sum().ToString());
            var user = User();
            var api = new Qt2Api(user);
            string token = api.GetToken();

            Assert.Equal(token, new Qt2Api(user).GetToken());
            Assert.NotEqual(token, new Qt2Api(User()).GetToken());
            Assert.Equal(6, api.Call<int[], int>("Calc/Sum", new[] { 1, 2, 3 }));
            // The string overload accepts a leading slash and returns the response text unparsed,
            // "3" for [1,2].
            Assert.Equal("3", api.Call<int>("/Calc/Sum", "[1,2]"));
            Assert.Contains("404", Assert.Throws<BusinessException>(() => api.Call<int[], int>("Calc/None", new int[0])).Message);

            byte[] content = Encoding.UTF8.GetBytes("货单 x");
            // The returned Guid is the path that downloads the same bytes, here UTF-8 text with
            // non-ASCII characters.
            FileUploadInfo up = api.UploadFile(new MemoryStream(content), "bill.txt");
            Assert.Equal("bill.txt", up.FileName);
            Assert.Equal(content, api.DownLoadFile(new DownFileInfo { FilePath = up.Guid }));
            // Assert.Throws needs the exact type, so a missing file raises a plain Exception, not
            // a subclass.
            Assert.Throws<Exception>(() => api.DownLoadFile(new DownFileInfo { FilePath = "missing" }));

            Assert.True(api.OmsLogOut(token));
            Assert.Contains("505", Assert.Throws<BusinessException>(() => new Qt2Api(user).Call<int[], int>("Calc/Sum", new[] { 1 })).Message);
            Assert.Equal(1, new Qt2Api(user).Call<int[], int>("Calc/Sum", new[] { 1 }));
            // Logs out the token that a fresh Qt2Api fetched after the first logout, then repeats
            // the 505-then-success pattern with the string overload.
            Assert.True(api.OmsLogOut(new Qt2Api(user).GetToken()));
            Assert.Contains("505", Assert.Throws<BusinessException>(() => new Qt2Api(user).Call<int>("Calc/Sum", "[1]")).Message);
            Assert.Equal("1", new Qt2Api(user).Call<int>("Calc/Sum", "[1]"));
        }

        [Fact]
        public void BaiduApiGeocodesReverseGeocodesAndConvertsOnTheSettingsAddresses()
        {
            BaiduMapServer.Start("http://127.0.0.1:5892");
            var api = new BaiduApi();
            string address = "浙江省杭州市西湖区文三路90号";

            BResult found = api.GetLocationByAddress(address);
            // Reverse geocoding the coordinates found for the address returns that same address.
            BResult back = api.GetLocationByCoordinate(found.result.location.lat, found.result.location.lng);
            Assert.Equal(0, back.status);
            Assert.Equal(address, back.result.formatted_address);
            Assert.Equal("杭州市", back.result.addressComponent.city);

            BResult cut = api.GetLocationByAddress("中国", "杭州", new string('a', 120));
            // A 120-character detail comes back as 95 characters.
            Assert.Equal(new string('a', 95), cut.result.formatted_address);

            // The result puts longitude in x and latitude in y, both shifted slightly from the
            // given point.
            BPoint bd = api.ConvertGooglePoint("39.915", "116.404").result.Single();
            Assert.InRange(double.Parse(bd.x), 116.41, 116.42);
            Assert.InRange(double.Parse(bd.y), 39.92, 39.93);
            // Empty input yields a non-zero status instead of an exception.
            Assert.NotEqual(0, api.GetLocationByAddress("").status);
            Assert.NotEqual(0, api.GetLocationByCoordinate("", "").status);
        }
    }
}
