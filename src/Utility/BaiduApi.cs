/*
 * Geocodes addresses, reverse-geocodes coordinates, builds driving distance matrices and converts
 * coordinates, sending each request to either the Baidu map service or the Google Maps service.
 * The public entry points pick the service from the country text or from whether the current
 * user's language is exactly "zh-cn". They then call Baidu directly or hand off to private Google
 * helpers, and both sides fill the same BResult or RMApiResult shapes declared at the top. Baidu
 * geocoding replies arrive wrapped in a JSONP callback and are unwrapped by regex before
 * deserializing, while Google replies are parsed as JObject and mapped field by field. Every
 * request goes through one shared HttpHelper. Most failures are folded into a result with status
 * -1 and a message instead of an exception.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.WebDataHub;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Allevik.FrameWorkCore.Utility
{

    /// <summary>
    /// Common envelope for geocoding results from either service. The Google helpers set status 0
    /// on success, every local failure path sets -1 with the reason in message, and Baidu replies
    /// keep whatever status the service sent.
    /// </summary>
    public class BResult
    {
        public int status { get; set; }
        public BResultParameter? result { get; set; }
        public string? message { get; set; }

    }
    /// <summary>
    /// One converted point from the coordinate-conversion reply; x and y keep the deserialized
    /// text.
    /// </summary>
    public class BPoint
    {
        public string? x { get; set; }
        public string? y { get; set; }
    }
    /// <summary>
    /// Reply shape for ConvertGooglePoint. Status -1 is also produced locally when the HTTP call
    /// does not return 200 with a body.
    /// </summary>
    public class BConvertResult
    {
        public int status { get; set; }
        public List<BPoint>? result { get; set; }
    }
    /// <summary>
    /// Coordinates are kept as text, so the Google helpers store the token text of lat and lng
    /// without numeric parsing. Only lng and lat are filled on the Google paths; the other fields
    /// come only from Baidu replies.
    /// </summary>
    public class BLocation
    {
        public string? lng { get; set; }
        public string? lat { get; set; }
        public string? precise { get; set; }
        public string? confidence { get; set; }
        public string? level { get; set; }
    }

    /// <summary>
    /// Filled from Baidu's addressComponent object as is. On the Google reverse path it is filled
    /// one field at a time by SetValue, according to each component's type.
    /// </summary>
    public class BAddressComponent
    {
        public string? city { get; set; }
        public string? country { get; set; }
        public string? direction { get; set; }
        public string? distance { get; set; }
        public string? district { get; set; }
        public string? province { get; set; }
        public string? street { get; set; }
        public string? street_number { get; set; }
        public string? country_code { get; set; }
    }
    /// <summary>
    /// On the Google paths only formatted_address, location and, for reverse lookups,
    /// addressComponent are set, so business stays null there.
    /// </summary>
    public class BResultParameter
    {
        public string? formatted_address { get; set; }
        public string? business { get; set; }
        public BAddressComponent? addressComponent { get; set; }
        public BLocation? location { get; set; }
    }
    /// <summary>
    /// Distance-matrix reply. On the Google path, result is one flat list with an entry per origin
    /// and destination pair.
    /// </summary>
    public class RMApiResult
    {
        public int status { get; set; }
        public List<result>? result { get; set; }
        public string? message { get; set; }
    }
    /// <summary>
    /// One matrix cell; Json.NET fills distance and duration from each element's keys of the same
    /// names.
    /// </summary>
    public class result
    {
        public distance? distance { get; set; }
        public duration? duration { get; set; }
    }
    /// <summary>
    /// text is the service's display string, and value is the numeric amount parsed into decimal.
    /// </summary>
    public class distance
    {
        public string? text { get; set; }
        public decimal value { get; set; }
    }
    public class duration
    {
        public string? text { get; set; }
        public decimal value { get; set; }
    }
    public class BaiduApi
    {
        /// <summary>
        /// One HttpHelper instance serves every request method on this object.
        /// </summary>
        private HttpHelper httpHeler = new HttpHelper();
        /// <summary>
        /// Each request overwrites this field, so it holds only the latest response on this
        /// instance; GoogleLocationByAddress uses a local variable instead.
        /// </summary>
        private HttpResult? httpResult = null;

        /// <summary>
        /// Exact, case-sensitive comparison, so any language string other than "zh-cn", including
        /// "zh-CN", sends the language-based entry points to Google.
        /// </summary>
        bool isZh_cn()
        {
            return Allevik.FrameWorkCore.UserSession.UserContext.GetUserLanguages() == "zh-cn";
        }
        /// <summary>
        /// A BaiduMap_GeocodingAPI app setting replaces the whole default URL. Callers append
        /// parameters beginning with "&amp;", so an override must already contain a query string.
        /// </summary>
        public string GeocodingApi
        {
            get
            {
                var api2 = "https://api.map.baidu.com/geocoder/v2/?ak=" + AllevikFrameWorkCoreConfig.GetMapKey().v1;
                return ConfigurationManager.AppSettings["BaiduMap_GeocodingAPI"] ?? api2;
            }
        }
        /// <summary>
        /// Same override rule, using the v2 value as the key parameter. Only
        /// GoogleLocationByAddress reads this property; the reverse lookup builds its own URL.
        /// </summary>
        public string GoogleApi
        {
            get
            {


                var api2 = "https://maps.googleapis.com/maps/api/geocode/json?key=" + AllevikFrameWorkCoreConfig.GetMapKey().v2;

                return ConfigurationManager.AppSettings["GoogleMap_GeocodingAPI"] ?? api2;
            }
        }
        /// <summary>
        /// Coordinate-conversion base URL, overridable through BaiduMap_GeoconvAPI under the same
        /// query-string rule.
        /// </summary>
        public string GeoconvApi
        {
            get
            {
                var api2 = "https://api.map.baidu.com/geoconv/v1/?ak=" + AllevikFrameWorkCoreConfig.GetMapKey().v1;
                return ConfigurationManager.AppSettings["BaiduMap_GeoconvAPI"] ?? api2;
            }
        }
        /// <summary>
        /// Picks the service from the country text rather than the user language: Chinese country
        /// names go to Baidu, and everything else goes to Google with a fallback to the city.
        /// </summary>
        public BResult GetLocationByAddress(string country, string city, string address)
        {
            // Matches when the country text contains either Chinese form of the country name, so a
            // country written in another language, such as "China", takes the Google branch.
            if (country.Contains("中国") || country.Contains("中华"))
            {
                try
                {
                    var originAddress = address;
                    // Long addresses are cut by UTF-8 byte count. An address of 100 bytes or more
                    // is replaced by the text decoded from its first 95 bytes, so a 120-byte
                    // address keeps bytes 0–94; anything under 100 bytes is sent unchanged.
                    var utf8ByteAddress = Encoding.UTF8.GetBytes(address);
                    var utf8Address = Encoding.UTF8.GetString(utf8ByteAddress, 0,
                        utf8ByteAddress.Length > 95 ? 95 : utf8ByteAddress.Length - 1);
                    address = utf8ByteAddress.Length < 100 ? address : utf8Address;
                    // Logs the untruncated address together with its UTF-8 byte length.
                    LogEx.LogInfo("address：" + originAddress + "addressr的UTF8编码长度" +
                                  Encoding.UTF8.GetByteCount(originAddress).ToString());
                    // The callback parameter makes the service wrap its JSON as
                    // showLocation({...}), which the regex below unwraps.
                    var url = GeocodingApi + "&address=" + HttpUtility.UrlEncode(address) + "&output=json&callback=showLocation";
                    httpResult = httpHeler.GetHtml(new HttpItem()
                    {
                        URL = url,
                        Method = "GET",
                        Timeout = 20000,
                        ResultType = ResultType.String
                    });
                    var t = httpResult.Html;
                    // The lazy group stops at the first "})". Without Singleline it cannot cross a
                    // line break, so the payload must arrive on one line. The outer braces are
                    // re-added below before deserializing.
                    var receiveMatch = Regex.Match(t, @"showLocation\(\{(?<json>.*?)\}\)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
                    if (receiveMatch.Success)
                    {
                        var json = "{" + receiveMatch.Groups["json"].Value + "}";
                        return JsonConvert.DeserializeObject<BResult>(json)!;
                    }
                    else
                    {
                        // Reached when the body lacks the JSONP wrapper; the raw body is logged
                        // and the generic failure below is returned.
                        LogEx.LogInfo("百度解析地址API返回HTML：" + t.ToString());
                    }
                }
                catch (Exception e)
                {
                    // Any exception, whether from the request or from deserialization, becomes
                    // status -1 carrying the exception message.
                    return new BResult
                    {
                        status = -1,
                        message = e.Message
                    };
                }

                return new BResult
                {
                    status = -1,
                    message = "坐标查询失败"
                };
            }
            else
            {
                // The country text is prefixed directly to the address. If Google returns any
                // status but 0, a second lookup with country plus city runs, and its result is
                // returned even if it also fails.
                var result = GoogleLocationByAddress(country + address);
                if (result.status != 0)
                {
                    // An empty city skips the retry, so the first failure is returned as is.
                    if (!String.IsNullOrEmpty(city))
                    {
                        result = GoogleLocationByAddress(country + city);
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// Sends the same Baidu request as the three-argument overload, but the service is chosen
        /// by the user's language. There is no address truncation and no explicit timeout.
        /// </summary>
        public BResult GetLocationByAddress(string address)
        {
            if (isZh_cn())
            {
                try
                {
                    var url = GeocodingApi + "&address=" + HttpUtility.UrlEncode(address) + "&output=json&callback=showLocation";
                    httpResult = httpHeler.GetHtml(new HttpItem()
                    {
                        URL = url,
                        Method = "GET",
                        ResultType = ResultType.String
                    });
                    var t = httpResult.Html;
                    var receiveMatch = Regex.Match(t!, @"showLocation\(\{(?<json>.*?)\}\)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
                    if (receiveMatch.Success)
                    {
                        var json = "{" + receiveMatch.Groups["json"].Value + "}";
                        return JsonConvert.DeserializeObject<BResult>(json)!;
                    }
                    else
                    {
                        LogEx.LogInfo("百度解析地址API返回HTML：" + t.ToString());
                    }
                }
                catch (Exception e)
                {
                    return new BResult
                    {
                        status = -1,
                        message = e.Message
                    };
                }
                return new BResult
                {
                    status = -1,
                    message = "坐标查询失败"
                };
            }
            else
            {
                return GoogleLocationByAddress(address);
            }
        }
        /// <summary>
        /// Reverse geocoding: lat and lnt are joined as "lat,lnt" into the location parameter, for
        /// example "30.5,114.3". Baidu replies are unwrapped from renderReverse({...}), and
        /// non-"zh-cn" users get the Google helper.
        /// </summary>
        public BResult GetLocationByCoordinate(string lat, string lnt)
        {
            if (isZh_cn())
            {
                try
                {
                    var location = lat + "," + lnt;
                    httpResult = httpHeler.GetHtml(new HttpItem()
                    {
                        URL = GeocodingApi + $"&callback=renderReverse&location={location}&output=json&pois=1&latest_admin=1",
                        Method = "GET",
                        ResultType = ResultType.String
                    });
                    var t = httpResult.Html;
                    var receiveMatch = Regex.Match(t!, @"renderReverse\(\{(?<json>.*?)\}\)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
                    // Unlike the forward lookups, an unmatched reply is not logged; it falls
                    // through to the generic failure.
                    if (receiveMatch.Success)
                    {
                        var json = "{" + receiveMatch.Groups["json"].Value + "}";
                        return JsonConvert.DeserializeObject<BResult>(json)!;
                    }
                }
                catch (Exception e)
                {
                    return new BResult
                    {
                        status = -1,
                        message = e.Message
                    };
                }
                return new BResult
                {
                    status = -1,
                    message = "坐标查询失败"
                };
            }
            else
            {
                return googleLocationByCoordinate(lat, lnt);
            }
        }
        /// <summary>
        /// Builds its URL from its own template instead of GoogleApi, so the GoogleMap_GeocodingAPI
        /// setting does not apply here. The result starts at status -1 and moves to 0 only when
        /// Google reports "OK".
        /// </summary>
        BResult googleLocationByCoordinate(string lat, string lnt)
        {

            BResult result = new BResult();
            result.status = -1;
            try
            {
                string GoogleApiUrl = "https://maps.googleapis.com/maps/api/geocode/json?latlng={0}&key=" + AllevikFrameWorkCoreConfig.GetMapKey().v2;
                var location = lat + "," + lnt;
                httpResult = httpHeler.GetHtml(new HttpItem()
                {
                    URL = string.Format(GoogleApiUrl, location),
                    Method = "GET",
                    ResultType = ResultType.String
                });
                var responseStr = httpResult.Html;
                JObject jo = JObject.Parse(responseStr!);
                if (jo == null) return null!;
                JToken status = Response.GetJobjectFirstValue("status", jo);
                // message always receives the raw status text, so a non-OK reply comes back as
                // status -1 with Google's status string.
                result.message = status.ToString();
                if (status.ToString() == "OK")
                {
                    result.status = 0;
                    JToken results = Response.GetJobjectFirstValue("results", jo);
                    if (results != null)
                    {
                        // address_components and formatted_address are fetched through
                        // GetJobjectFirstValue on the whole document, not on a chosen entry of
                        // results, while location is searched under results.
                        JToken address_components = Response.GetJobjectFirstValue("address_components", jo);
                        JToken formatted_address = Response.GetJobjectFirstValue("formatted_address", jo);
                        result.result = new BResultParameter();
                        result.result.formatted_address = formatted_address.ToString();
                        result.result.addressComponent = new BAddressComponent();
                        result.result.location = new BLocation();
                        var locationObj = Response.FindToken(results, "location");
                        if (locationObj != null)
                        {
                            var latToken = Response.FindToken(locationObj, "lat");
                            var lngToken = Response.FindToken(locationObj, "lng");
                            // lat and lng are copied only when both tokens exist, so a half-filled
                            // location never appears.
                            if (latToken != null && lngToken != null)
                            {
                                result.result.location.lat = latToken.ToString();
                                result.result.location.lng = lngToken.ToString();
                            }
                        }

                        // Each component is handled in turn: its long_name and its types are
                        // collected into fresh lists, then SetValueByType writes long_name into
                        // every field its types map to. When two components share a type, the
                        // later one overwrites the earlier.
                        var tokens = new List<JToken>();
                        var allAddressToken = address_components.Children();
                        if (allAddressToken.Any())
                        {
                            foreach (var addressToken in allAddressToken)
                            {
                                tokens = new List<JToken>();
                                // If a component has no long_name, null is written into the fields
                                // its types select.
                                string long_name = null!;
                                Response.FindToken(addressToken, "long_name", ref tokens);
                                if (tokens != null && tokens.Count > 0)
                                {
                                    long_name = tokens[0].ToString();
                                }
                                tokens = new List<JToken>();
                                Response.FindToken(addressToken, "types", ref tokens);
                                if (tokens != null && tokens.Count > 0)
                                {
                                    SetValueByType(result.result, long_name, tokens);
                                }
                            }
                        }

                    }
                }
                return result;
            }
            catch (Exception e)
            {
                return new BResult
                {
                    status = -1,
                    message = e.Message
                };
            }
        }

        /// <summary>
        /// A collected token may be the component's whole types array, so arrays are flattened one
        /// level. For example, [["locality","political"]] calls SetValue with "locality" and then
        /// with "political", which matches no case and is ignored.
        /// </summary>
        void SetValueByType(BResultParameter p, string long_name, List<JToken> types)
        {
            if (types == null || types.Count < 1) return;
            foreach (JToken jt in types)
            {
                if (jt.Type == JTokenType.Array)
                {
                    var children = jt.Children();
                    foreach (var child in children)
                        SetValue(p, long_name, child);
                }
                else
                    SetValue(p, long_name, jt);
            }
        }

        /// <summary>
        /// Maps one Google type string onto a field of addressComponent, which the caller must
        /// already have created. Unlisted types are ignored, "China" is stored as the Chinese
        /// country name, and postal_code is written to country_code.
        /// </summary>
        void SetValue(BResultParameter p, string long_name, JToken jt)
        {
            switch (jt.ToString())
            {
                case "country":
                    if (long_name == "China")
                        p.addressComponent!.country = "中国";
                    else p.addressComponent!.country = long_name;
                    break;
                case "administrative_area_level_1":
                    p.addressComponent!.province = long_name;
                    break;
                case "locality":
                    p.addressComponent!.city = long_name;
                    break;
                case "sublocality":
                    p.addressComponent!.district = long_name;
                    break;
                case "route":
                    p.addressComponent!.street = long_name;
                    break;
                case "street_number":
                    p.addressComponent!.street_number = long_name;
                    break;
                case "postal_code":
                    p.addressComponent!.country_code = long_name;
                    break;
            }
        }

        /// <param name="tactics">
        /// 10	驾车最短时间
        ///11	驾车最短距离
        ///12	驾车不走高速
        ///13	驾车躲避拥堵
        ///14	最短时间&不走高速
        ///15	最短时间&躲避拥堵
        ///16	躲避拥堵&不走高速
        ///17	最短时间&躲避拥堵&不走高速
        /// </param>
        public RMApiResult GetRouteMatrixByLatAndLng(string lat, string lnt, string tactics = "11")
        {
            if (isZh_cn())
            {
                try
                {
                    var url = "http://api.map.baidu.com/routematrix/v2/driving?output=json&ak=" + AllevikFrameWorkCoreConfig.GetMapKey().v1;
                    // lat is sent as origins and lnt as destinations, so each carries a whole
                    // location string rather than one coordinate. tactics is passed through
                    // unchecked.
                    url = url + "&tactics=" + tactics + "&origins=" + lat + "&destinations=" + lnt;
                    httpResult = httpHeler.GetHtml(new HttpItem()
                    {
                        URL = url,
                        Method = "GET",
                        ResultType = ResultType.String
                    });
                    var t = httpResult.Html;
                    // The reply is plain JSON without a callback wrapper and is deserialized as
                    // is, keeping Baidu's own status.
                    return JsonConvert.DeserializeObject<RMApiResult>(t!)!;
                }
                catch (Exception e)
                {
                    return new RMApiResult
                    {
                        status = -1,
                        message = e.Message
                    };
                }
            }
            else
            {
                return googleRouteMatrixByLatAndLng(lat, lnt);
            }
        }
        /// <summary>
        /// Sends the same origins and destinations to Google. On "OK" the status becomes 1, and
        /// every element of every row is appended in row order, so 2 origins × 3 destinations yield
        /// 6 entries, with the first origin's three first.
        /// </summary>
        RMApiResult googleRouteMatrixByLatAndLng(string lat, string lnt)
        {
            RMApiResult result = new RMApiResult();
            result.status = -1;
            JToken status = null!;
            try
            {
                var url = "https://maps.googleapis.com/maps/api/distancematrix/json?units=metric&origins={0}&destinations={1}&key=" + AllevikFrameWorkCoreConfig.GetMapKey().v2;
                url = string.Format(url, lat, lnt);
                httpResult = httpHeler.GetHtml(new HttpItem()
                {
                    URL = url,
                    Method = "GET",
                    ResultType = ResultType.String
                });
                JObject jo = JObject.Parse(httpResult.Html!);
                status = Response.GetJobjectFirstValue("status", jo);
                if (status.ToString() == "OK")
                {
                    result.status = 1;
                    result.message = status.ToString();
                    result.result = new List<Utility.result>();
                    var rows = Response.GetJobjectValues("rows", jo);
                    if (rows != null)
                    {
                        var rowsCount = rows.Count();
                        if (rowsCount > 0)
                        {
                            for (var j = 0; j < rowsCount; j++)
                            {
                                JToken thisRow = rows[j];
                                JToken elementsToken = thisRow.SelectToken("elements")!;
                                // Rows without a populated elements array add nothing, so the list
                                // can be shorter than origins times destinations.
                                if (elementsToken != null && elementsToken.HasValues)
                                {
                                    var elements = elementsToken.Children();
                                    if (elements.Any())
                                    {
                                        foreach (JToken element in elements)
                                        {
                                            result.result.Add(JsonEx.JsonConvert.DeserializeObject<Utility.result>(element.ToString())!); ;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Non-OK replies return status -1 with the status text as message and no
                    // result list.
                    result.message = status == null ? "error" : status.ToString();
                    result.status = -1;
                }
                return result;
            }
            catch (Exception e)
            {
                return new RMApiResult
                {
                    status = -1,
                    message = e.Message
                };
            }
        }


        /// <summary>
        /// Forward Google geocoding through GoogleApi with a 20-second timeout. It returns status 0
        /// only when the reply is "OK" and contains a location; otherwise it logs the raw body and
        /// returns the generic failure.
        /// </summary>
        BResult GoogleLocationByAddress(string address)
        {
            BResult result = new BResult();
            result.status = -1;

            try
            {
                // Commas become spaces before URL-encoding, so "Paris,France" is sent as the
                // encoded form of "Paris France".
                var url = string.Format(GoogleApi + "&address={0}", HttpUtility.UrlEncode(address.Replace(",", " ")));
                var Http = httpHeler.GetHtml(new HttpItem()
                {
                    URL = url,
                    Method = "GET",
                    Timeout = 20000,
                    ResultType = ResultType.String
                });
                var responseStr = Http.Html;
                if (!String.IsNullOrEmpty(responseStr))
                {
                    JObject jo = JObject.Parse(responseStr);
                    JToken status = Response.GetJobjectFirstValue("status", jo);
                    if (status.ToString() == "OK")
                    {
                        result.status = 0;
                        result.message = status.ToString();
                        // location and formatted_address are fetched through GetJobjectFirstValue
                        // on the whole document rather than from a chosen entry of results.
                        JToken locationResult = Response.GetJobjectFirstValue("location", jo);
                        if (locationResult != null)
                        {
                            JToken lat = locationResult.SelectToken("lat")!;
                            JToken lnt = locationResult.SelectToken("lng")!;
                            result.result = new BResultParameter();
                            result.result.location = new BLocation()
                            {
                                lat = lat.ToString(),
                                lng = lnt.ToString()
                            };
                            result.result.formatted_address = Response.GetJobjectFirstValue("formatted_address", jo).ToString();
                            return result;
                        }
                    }

                    result.message = status.ToString();

                }
                // Reached for any reply that lacks an "OK" status or a location; the raw body is
                // logged before the generic failure is returned.
                LogEx.LogInfo("百度解析地址API返回HTML：" + responseStr!.ToString());
            }
            catch (Exception e)
            {
                return new BResult()
                {
                    status = -1,
                    message = e.Message
                };
            }


            return new BResult
            {
                status = -1,
                message = "坐标查询失败"
            }; ;
        }

        /// <summary>
        /// Coordinates go out as "lnt,lat", longitude first, with fixed from and to values. There
        /// is no exception handling here, so request failures reach the caller. Only a 200 reply
        /// with a non-empty body is deserialized; anything else becomes status -1.
        /// </summary>
        public BConvertResult ConvertGooglePoint(string lat, string lnt)
        {
            httpResult = httpHeler.GetHtml(new HttpItem()
            {
                URL = GeoconvApi + $"&coords={lnt},{lat}&from=1&to=5",
                Method = "GET",
                ResultType = ResultType.String
            });
            if (httpResult.StatusCode == HttpStatusCode.OK && !string.IsNullOrEmpty(httpResult.Html))
            {
                return JsonConvert.DeserializeObject<BConvertResult>(httpResult.Html)!;
            }
            return new BConvertResult()
            {
                status = -1
            };
        }
    }
}
