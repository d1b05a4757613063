// Stand-in for the Baidu map web services (geocoder v2 and geoconv v1, the addresses of appSettings BaiduMap_GeocodingAPI and
// BaiduMap_GeoconvAPI that src/Utility/BaiduApi.cs calls), which can't be reached here: a small HttpListener endpoint that
// computes its answers from the request. Geocoding places an address at a point worked out from its text and remembers it;
// reverse geocoding (location=lat,lng) names the nearest remembered address; geoconv turns WGS84 points (from=1) into BD09 (to=5).
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;

namespace Allevik.Stubs
{
    public class BaiduMapServer : LocalHttpServer
    {
        private static readonly ConcurrentDictionary<string, BaiduMapServer> running = new ConcurrentDictionary<string, BaiduMapServer>();
        private readonly ConcurrentDictionary<string, double[]> places = new ConcurrentDictionary<string, double[]>();

        /// <summary>
        /// The server on baseUrl (e.g. "http://127.0.0.1:5892"), started on first use and shared in the process.
        /// </summary>
        public static BaiduMapServer Start(string baseUrl)
        {
            return running.GetOrAdd(baseUrl.TrimEnd('/'), url => new BaiduMapServer(url));
        }

        private BaiduMapServer(string baseUrl) : base(baseUrl)
        {
        }

        protected override void Answer(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            string answer;
            if (query["coords"] != null)
                answer = Geoconv(query["coords"], query["from"], query["to"]);
            else if (query["address"] != null)
                answer = Wrap(query["callback"], Geocode(query["address"]));
            else if (query["location"] != null)
                answer = Wrap(query["callback"], Reverse(query["location"]));
            else
                answer = "{\"status\":2,\"message\":\"Parameter Invalid\"}";
            byte[] body = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "text/javascript; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static string Wrap(string callback, string json)
        {
            return string.IsNullOrEmpty(callback) ? json : callback + "&&" + callback + "(" + json + ")";
        }

        /// <summary>
        /// A point inside China's box taken from the md5 of the address, so one address always lands on one point.
        /// </summary>
        private string Geocode(string address)
        {
            if (address.Trim().Length == 0)
                return "{\"status\":1,\"message\":\"Internal Service Error:无相关结果\"}";
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(address));
            // Unlike the Baidu geocoder, the point comes only from the MD5 of the address text,
            // scaled into about 73 to 135 degrees east and 18 to 53 degrees north, so it bears no
            // relation to where the address really lies.
            double lng = Math.Round(73 + 62.0 * BitConverter.ToUInt32(hash, 0) / uint.MaxValue, 6);
            double lat = Math.Round(18 + 35.0 * BitConverter.ToUInt32(hash, 4) / uint.MaxValue, 6);
            places[address] = new[] { lng, lat };
            return JsonSerializer.Serialize(new
            {
                status = 0,
                result = new { location = new { lng, lat }, precise = 1, confidence = 80, level = "地址", formatted_address = address }
            });
        }

        private string Reverse(string location)
        {
            string[] parts = location.Split(',');
            double lat, lng;
            if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat) || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lng))
                return "{\"status\":2,\"message\":\"Parameter Invalid\"}";
            var nearest = places.OrderBy(p => Math.Pow(p.Value[0] - lng, 2) + Math.Pow(p.Value[1] - lat, 2)).FirstOrDefault();
            // Unlike the Baidu service, only an address geocoded earlier by this process within
            // 0.01 degrees (longitude plus latitude difference) is named; any other point comes
            // back with an empty formatted_address and no addressComponent.
            if (nearest.Key == null || Math.Abs(nearest.Value[0] - lng) + Math.Abs(nearest.Value[1] - lat) > 0.01)
                return "{\"status\":0,\"result\":{\"location\":{\"lng\":" + lng.ToString(CultureInfo.InvariantCulture) + ",\"lat\":" + lat.ToString(CultureInfo.InvariantCulture) + "},\"formatted_address\":\"\"}}";
            // 省/市/区(县)/其余 taken apart from the remembered address
            Match m = Regex.Match(nearest.Key, "^(?<p>.+?省)?(?<c>.+?市)?(?<d>.+?[区县])?(?<s>.*)$");
            return JsonSerializer.Serialize(new
            {
                status = 0,
                result = new
                {
                    location = new { lng, lat },
                    formatted_address = nearest.Key,
                    addressComponent = new { country = "中国", province = m.Groups["p"].Value, city = m.Groups["c"].Value, district = m.Groups["d"].Value, street = m.Groups["s"].Value }
                }
            }, new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        /// <summary>
        /// coords "lng,lat;lng,lat"; from=1 (WGS84) to=5 (BD09): WGS84 to GCJ02 by the published offset, then GCJ02 to BD09.
        /// </summary>
        private static string Geoconv(string coords, string from, string to)
        {
            // Only WGS84 to BD09 is converted here; other from/to pairs, which the Baidu geoconv
            // service also converts, get status 21.
            if (from != "1" || to != "5")
                return "{\"status\":21,\"message\":\"from or to invalid\"}";
            var points = coords.Split(';').Select(c =>
            {
                string[] p = c.Split(',');
                double lng = double.Parse(p[0], CultureInfo.InvariantCulture), lat = double.Parse(p[1], CultureInfo.InvariantCulture);
                double[] gcj = WgsToGcj(lng, lat);
                double x = gcj[0], y = gcj[1], xPi = Math.PI * 3000.0 / 180.0;
                double z = Math.Sqrt(x * x + y * y) + 0.00002 * Math.Sin(y * xPi);
                double theta = Math.Atan2(y, x) + 0.000003 * Math.Cos(x * xPi);
                return new { x = z * Math.Cos(theta) + 0.0065, y = z * Math.Sin(theta) + 0.006 };
            }).ToList();
            return JsonSerializer.Serialize(new { status = 0, result = points });
        }

        private static double[] WgsToGcj(double lng, double lat)
        {
            const double a = 6378245.0, ee = 0.00669342162296594323;
            double x = lng - 105.0, y = lat - 35.0;
            double dLat = -100.0 + 2.0 * x + 3.0 * y + 0.2 * y * y + 0.1 * x * y + 0.2 * Math.Sqrt(Math.Abs(x))
                + (20.0 * Math.Sin(6.0 * x * Math.PI) + 20.0 * Math.Sin(2.0 * x * Math.PI)) * 2.0 / 3.0
                + (20.0 * Math.Sin(y * Math.PI) + 40.0 * Math.Sin(y / 3.0 * Math.PI)) * 2.0 / 3.0
                + (160.0 * Math.Sin(y / 12.0 * Math.PI) + 320 * Math.Sin(y * Math.PI / 30.0)) * 2.0 / 3.0;
            double dLng = 300.0 + x + 2.0 * y + 0.1 * x * x + 0.1 * x * y + 0.1 * Math.Sqrt(Math.Abs(x))
                + (20.0 * Math.Sin(6.0 * x * Math.PI) + 20.0 * Math.Sin(2.0 * x * Math.PI)) * 2.0 / 3.0
                + (20.0 * Math.Sin(x * Math.PI) + 40.0 * Math.Sin(x / 3.0 * Math.PI)) * 2.0 / 3.0
                + (150.0 * Math.Sin(x / 12.0 * Math.PI) + 300.0 * Math.Sin(x / 30.0 * Math.PI)) * 2.0 / 3.0;
            double radLat = lat / 180.0 * Math.PI;
            double magic = 1 - ee * Math.Sin(radLat) * Math.Sin(radLat);
            double sqrtMagic = Math.Sqrt(magic);
            dLat = dLat * 180.0 / (a * (1 - ee) / (magic * sqrtMagic) * Math.PI);
            dLng = dLng * 180.0 / (a / sqrtMagic * Math.Cos(radLat) * Math.PI);
            return new[] { lng + dLng, lat + dLat };
        }
    }
}
