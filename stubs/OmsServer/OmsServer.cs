// Stand-in for the OMS server (the SCM web API that src/Utility/Qt2Api.cs calls), which is not served here: a small
// HttpListener endpoint on a local url answering in the {c, msg, rid, v} form Qt2Api reads. GetTokenBySsid gives a new
// token for the ssid, Logout drops the token of the call, file/Upload keeps the posted file in a folder under a new Guid,
// file/DownloadInner sends it back, GetAuditConfig answers the audit rules handed to it; other paths go to mapped handlers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace Allevik.Stubs
{
    public class OmsServer : LocalHttpServer
    {
        private static readonly ConcurrentDictionary<string, OmsServer> running = new ConcurrentDictionary<string, OmsServer>();
        private readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, Func<string, string>> handlers = new ConcurrentDictionary<string, Func<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The server on baseUrl (e.g. "http://127.0.0.1:5891"), started on first use and shared in the process.
        /// </summary>
        public static OmsServer Start(string baseUrl)
        {
            return running.GetOrAdd(baseUrl.TrimEnd('/'), url => new OmsServer(url));
        }

        private OmsServer(string baseUrl) : base(baseUrl)
        {
            Folder = Path.Combine(Path.GetTempPath(), "allevik-oms", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
        }

        /// <summary>
        /// Folder holding the uploaded files, one file per Guid.
        /// </summary>
        public string Folder { get; }

        /// <summary>
        /// JSON array of audit rules ({SysId, DbName, TableName, FieldName, IsPrimaryKey, IsAudit}); GetAuditConfig answers
        /// the rows whose SysId is the Host asked for.
        /// </summary>
        public string AuditRules { get; set; } = "[]";

        /// <summary>
        /// Answers calls to path: the handler gets the JSON of v (a string v is unwrapped) and returns the JSON of the answer's v.
        /// </summary>
        public void Map(string path, Func<string, string> handler)
        {
            handlers[path.Trim('/')] = handler;
        }

        protected override void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.Trim('/');
            string answer;
            byte[] body = null;
            try
            {
                if (path.Equals("file/Upload", StringComparison.OrdinalIgnoreCase))
                    answer = Known(context.Request.Headers["Token"]) ? Upload(context.Request) : "{\"c\":505,\"msg\":\"token invalid\"}";
                else if (path.Equals("file/DownloadInner", StringComparison.OrdinalIgnoreCase))
                {
                    string file = Path.Combine(Folder, Path.GetFileName(context.Request.QueryString["file"] ?? ""));
                    answer = null;
                    if (Known(context.Request.Headers["Token"]) && File.Exists(file))
                        body = File.ReadAllBytes(file);
                    else
                        answer = "<html><head><title>404</title></head><body>not found</body></html>";
                }
                else
                    answer = Call(path, context.Request);
            }
            catch (Exception ex)
            {
                answer = Envelope("500", ex.Message, null);
            }
            body = body ?? Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = answer == null ? "application/octet-stream" : answer.StartsWith("<") ? "text/html" : "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private string Call(string path, HttpListenerRequest request)
        {
            JsonNode args;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                args = JsonNode.Parse(reader.ReadToEnd());
            string token = (string)args["tk"];
            JsonNode v = args["v"];
            string vJson = v == null ? "null" : v.GetValueKind() == JsonValueKind.String ? (string)v : v.ToJsonString();
            string rid = (string)args["rid"];

            if (path.Equals("SCMBaseService/GetTokenBySsid", StringComparison.OrdinalIgnoreCase))
            {
                string ssid = (string)JsonNode.Parse(vJson)["Ssid"];
                if (string.IsNullOrEmpty(ssid))
                    return Envelope("400", "Ssid missing", rid);
                string newToken = Guid.NewGuid().ToString("N");
                tokens[newToken] = ssid;
                return Envelope("200", null, rid, "{\"Token\":\"" + newToken + "\"}");
            }
            if (!Known(token))
                return Envelope("505", "token invalid", rid);
            if (path.Equals("SCMBaseService/Logout", StringComparison.OrdinalIgnoreCase))
                return Envelope("200", null, rid, tokens.TryRemove(token, out _) ? "true" : "false");
            if (path.Equals("SCMAuditService/GetAuditConfig", StringComparison.OrdinalIgnoreCase))
            {
                string host = (string)JsonNode.Parse(vJson)["Host"];
                IEnumerable<JsonNode> rows = JsonNode.Parse(AuditRules).AsArray()
                    .Where(r => string.Equals((string)r["SysId"], host, StringComparison.OrdinalIgnoreCase));
                return Envelope("200", null, rid, new JsonArray(rows.Select(r => r.DeepClone()).ToArray()).ToJsonString());
            }
            Func<string, string> handler;
            if (!handlers.TryGetValue(path, out handler))
                return Envelope("404", "no service " + path, rid);
            return Envelope("200", null, rid, handler(vJson));
        }

        private bool Known(string token)
        {
            return !string.IsNullOrEmpty(token) && tokens.ContainsKey(token);
        }

        /// <summary>
        /// Keeps the one file of a multipart/form-data post (WebClient.UploadFile) under a new Guid.
        /// </summary>
        private string Upload(HttpListenerRequest request)
        {
            byte[] data;
            using (MemoryStream ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                data = ms.ToArray();
            }
            string boundary = "--" + request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"');
            string text = Encoding.Latin1.GetString(data);
            int headerEnd = text.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4;
            int end = text.IndexOf("\r\n" + boundary, headerEnd, StringComparison.Ordinal);
            string header = text.Substring(0, headerEnd);
            int nameAt = header.IndexOf("filename=\"", StringComparison.Ordinal) + "filename=\"".Length;
            string fileName = Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(header.Substring(nameAt, header.IndexOf('"', nameAt) - nameAt)));
            string guid = Guid.NewGuid().ToString("N");
            File.WriteAllBytes(Path.Combine(Folder, guid), data.Skip(headerEnd).Take(end - headerEnd).ToArray());
            return "{\"c\":200,\"v\":" + JsonSerializer.Serialize(new { FileName = fileName, Guid = guid }) + "}";
        }

        private static string Envelope(string c, string msg, string rid, string vJson = null)
        {
            return "{\"c\":\"" + c + "\",\"msg\":" + JsonSerializer.Serialize(msg) + ",\"rid\":" + JsonSerializer.Serialize(rid)
                + (vJson == null ? "" : ",\"v\":" + vJson) + "}";
        }
    }
}
