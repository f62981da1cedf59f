// Stand-in for Amazon S3 (the storage behind 006 Dorsavan.Cloud.AS3Client), on 127.0.0.1 only.
// It answers the path-style REST calls the Cloud library makes: list objects (GET /bucket?prefix=),
// list versions (GET /bucket?versions), put (PUT /bucket/key, plain or aws-chunked body) and get
// (GET /bucket/key[?versionId=]), keeping every version of every key in memory until it stops.
// Any bucket exists and any signature is accepted. `mono bin/FakeS3.exe [port]` runs it until the
// process is killed; the port comes from the argument, else from "port" in FakeS3.exe.config.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace FakeS3
{
    public class FakeS3Server : IDisposable
    {
        private const string NS = "http://s3.amazonaws.com/doc/2006-03-01/";

        private class Version
        {
            public string Key;
            public string Id;
            public byte[] Data;
            public string ETag;
            public DateTime Modified;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, List<Version>> _buckets = new Dictionary<string, List<Version>>();
        private int _nextVersion = 1;

        public FakeS3Server(int port)
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Serve(context.Request, context.Response);
                }
                catch (Exception ex)
                {
                    Reply(context.Response, 500, Error("InternalError", ex.Message));
                }
            }
        }

        private void Serve(HttpListenerRequest request, HttpListenerResponse response)
        {
            string raw = request.RawUrl;
            int q = raw.IndexOf('?');
            string path = q < 0 ? raw : raw.Substring(0, q);
            var query = ParseQuery(q < 0 ? "" : raw.Substring(q + 1));
            string[] parts = path.TrimStart('/').Split(new[] { '/' }, 2);
            string bucket = Uri.UnescapeDataString(parts[0]);
            string key = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";

            lock (_buckets)
            {
                List<Version> versions;
                if (!_buckets.TryGetValue(bucket, out versions))
                {
                    _buckets[bucket] = versions = new List<Version>();
                }
                if (request.HttpMethod == "PUT" && key != "")
                {
                    Put(versions, key, request, response);
                }
                else if (request.HttpMethod == "GET" && key != "")
                {
                    Get(versions, key, Value(query, "versionId"), response);
                }
                else if (request.HttpMethod == "GET" && query.ContainsKey("versions"))
                {
                    Reply(response, 200, ListVersions(bucket, versions, query));
                }
                else if (request.HttpMethod == "GET")
                {
                    Reply(response, 200, ListObjects(bucket, versions, query));
                }
                else
                {
                    Reply(response, 501, Error("NotImplemented", request.HttpMethod));
                }
            }
        }

        private void Put(List<Version> versions, string key, HttpListenerRequest request, HttpListenerResponse response)
        {
            byte[] body;
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            string sha = request.Headers["x-amz-content-sha256"] ?? "";
            string encoding = request.Headers["Content-Encoding"] ?? "";
            if (sha.StartsWith("STREAMING-") || encoding.Contains("aws-chunked"))
            {
                body = Unchunk(body);
            }
            string etag;
            using (var md5 = MD5.Create())
            {
                etag = "\"" + BitConverter.ToString(md5.ComputeHash(body)).Replace("-", "").ToLowerInvariant() + "\"";
            }
            var version = new Version { Key = key, Id = (_nextVersion++).ToString(CultureInfo.InvariantCulture), Data = body, ETag = etag, Modified = DateTime.UtcNow };
            versions.Add(version);
            response.Headers["ETag"] = etag;
            response.Headers["x-amz-version-id"] = version.Id;
            Reply(response, 200, null);
        }

        private void Get(List<Version> versions, string key, string versionId, HttpListenerResponse response)
        {
            Version version = versions.LastOrDefault(v => v.Key == key && (versionId == null || v.Id == versionId));
            if (version == null)
            {
                Reply(response, 404, Error(versionId == null ? "NoSuchKey" : "NoSuchVersion", key));
                return;
            }
            response.ContentType = "application/octet-stream";
            response.Headers["ETag"] = version.ETag;
            response.Headers["Last-Modified"] = version.Modified.ToString("R", CultureInfo.InvariantCulture);
            response.Headers["x-amz-version-id"] = version.Id;
            response.StatusCode = 200;
            response.ContentLength64 = version.Data.Length;
            response.OutputStream.Write(version.Data, 0, version.Data.Length);
            response.Close();
        }

        private static string ListObjects(string bucket, List<Version> versions, Dictionary<string, string> query)
        {
            string prefix = Value(query, "prefix") ?? "";
            string marker = Value(query, "marker") ?? "";
            bool url = Value(query, "encoding-type") == "url";
            var xml = new StringBuilder("<ListBucketResult xmlns=\"" + NS + "\">");
            xml.Append(Element("Name", bucket)).Append(Element("Prefix", prefix)).Append(Element("Marker", marker))
               .Append("<MaxKeys>1000</MaxKeys><IsTruncated>false</IsTruncated>");
            if (url)
            {
                xml.Append("<EncodingType>url</EncodingType>");
            }
            foreach (var group in Latest(versions, prefix).Where(g => string.CompareOrdinal(g.Key, marker) > 0))
            {
                Version latest = group.Last();
                xml.Append("<Contents>").Append(Element("Key", url ? Uri.EscapeDataString(latest.Key) : latest.Key))
                   .Append(Element("LastModified", Iso(latest.Modified))).Append(Element("ETag", latest.ETag))
                   .Append(Element("Size", latest.Data.Length.ToString(CultureInfo.InvariantCulture)))
                   .Append("<StorageClass>STANDARD</StorageClass></Contents>");
            }
            return xml.Append("</ListBucketResult>").ToString();
        }

        /// <summary>
        /// Keys in ordinal order, the versions of a key newest first, starting after the key marker
        /// (and, with a version marker, after that version of it).
        /// </summary>
        private static string ListVersions(string bucket, List<Version> versions, Dictionary<string, string> query)
        {
            string prefix = Value(query, "prefix") ?? "";
            string keyMarker = Value(query, "key-marker");
            string versionMarker = Value(query, "version-id-marker");
            var xml = new StringBuilder("<ListVersionsResult xmlns=\"" + NS + "\">");
            xml.Append(Element("Name", bucket)).Append(Element("Prefix", prefix)).Append(Element("KeyMarker", keyMarker ?? ""))
               .Append(Element("VersionIdMarker", versionMarker ?? "")).Append("<MaxKeys>1000</MaxKeys><IsTruncated>false</IsTruncated>");
            bool started = keyMarker == null;
            foreach (var group in Latest(versions, prefix))
            {
                bool first = true;
                foreach (Version version in group.AsEnumerable().Reverse())
                {
                    if (!started)
                    {
                        int order = string.CompareOrdinal(group.Key, keyMarker);
                        if (order > 0 || (order == 0 && versionMarker != null && !first && Passed(group, version, versionMarker)))
                        {
                            started = true;
                        }
                    }
                    if (started)
                    {
                        xml.Append("<Version>").Append(Element("Key", version.Key)).Append(Element("VersionId", version.Id))
                           .Append(Element("IsLatest", first ? "true" : "false")).Append(Element("LastModified", Iso(version.Modified)))
                           .Append(Element("ETag", version.ETag)).Append(Element("Size", version.Data.Length.ToString(CultureInfo.InvariantCulture)))
                           .Append("<StorageClass>STANDARD</StorageClass></Version>");
                    }
                    first = false;
                }
            }
            return xml.Append("</ListVersionsResult>").ToString();
        }

        /// <summary>
        /// True when the version marker lies among the newer versions of the key than this one.
        /// </summary>
        private static bool Passed(IGrouping<string, Version> group, Version version, string versionMarker)
        {
            return group.SkipWhile(v => v != version).Skip(1).Any(v => v.Id == versionMarker);
        }

        private static IEnumerable<IGrouping<string, Version>> Latest(List<Version> versions, string prefix)
        {
            return versions.Where(v => v.Key.StartsWith(prefix, StringComparison.Ordinal))
                .GroupBy(v => v.Key).OrderBy(g => g.Key, StringComparer.Ordinal);
        }

        /// <summary>
        /// The body of an aws-chunked upload: "size-hex;chunk-signature=...\r\n" + data + "\r\n" per
        /// chunk, ended by a chunk of size 0.
        /// </summary>
        private static byte[] Unchunk(byte[] body)
        {
            using (var data = new MemoryStream())
            {
                int at = 0;
                while (at < body.Length)
                {
                    int end = IndexOfCrLf(body, at);
                    string header = Encoding.ASCII.GetString(body, at, end - at);
                    int size = int.Parse(header.Split(';')[0], NumberStyles.HexNumber);
                    if (size == 0)
                    {
                        break;
                    }
                    data.Write(body, end + 2, size);
                    at = end + 2 + size + 2;
                }
                return data.ToArray();
            }
        }

        private static int IndexOfCrLf(byte[] body, int from)
        {
            for (int i = from; i < body.Length - 1; i++)
            {
                if (body[i] == '\r' && body[i + 1] == '\n')
                {
                    return i;
                }
            }
            return body.Length;
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>();
            foreach (string pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string name = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                result[name] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return result;
        }

        private static string Value(Dictionary<string, string> query, string name)
        {
            string value;
            return query.TryGetValue(name, out value) && value != "" ? value : null;
        }

        private static string Element(string name, string value)
        {
            return "<" + name + ">" + SecurityElement.Escape(value) + "</" + name + ">";
        }

        private static string Iso(DateTime time)
        {
            return time.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
        }

        private static string Error(string code, string message)
        {
            return "<Error>" + Element("Code", code) + Element("Message", message) + "</Error>";
        }

        private static void Reply(HttpListenerResponse response, int status, string xml)
        {
            response.StatusCode = status;
            byte[] body = xml == null ? new byte[0] : Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + xml);
            if (xml != null)
            {
                response.ContentType = "application/xml";
            }
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        public static void Main(string[] args)
        {
            int port = int.Parse(args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["port"], CultureInfo.InvariantCulture);
            using (var server = new FakeS3Server(port))
            {
                server.Start();
                Console.WriteLine("Fake S3 listening at http://127.0.0.1:" + port + "/");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
