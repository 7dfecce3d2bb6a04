// A stand-in for Google's servers: the OAuth token endpoint and the Drive API (v3 files, v2 about) as GDriveStorage
// calls them, for running and testing here. It keeps items and contents in memory; sign-in has no consent flow.
namespace GDriveStub
{
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web;

    /// <summary>
    /// Defines the <see cref="StubServer" />
    /// </summary>
    public class StubServer
    {
        /// <summary>
        /// Defines the Folder mimeType
        /// </summary>
        private const string Folder = "application/vnd.google-apps.folder";

        /// <summary>
        /// Defines the _listener
        /// </summary>
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// Defines the _client: its id, secret and refresh token
        /// </summary>
        private readonly string[] _client;

        /// <summary>
        /// Defines the _tokens issued, with the time each expires
        /// </summary>
        private readonly Dictionary<string, DateTime> _tokens = new Dictionary<string, DateTime>();

        /// <summary>
        /// Defines the _items, in the order they were made
        /// </summary>
        private readonly List<JObject> _items = new List<JObject>();

        /// <summary>
        /// Defines the _contents by item id
        /// </summary>
        private readonly Dictionary<string, byte[]> _contents = new Dictionary<string, byte[]>();

        /// <summary>
        /// Defines the _rootId
        /// </summary>
        private readonly string _rootId = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Initializes a new instance of the <see cref="StubServer"/> class.
        /// </summary>
        /// <param name="url">The loopback url<see cref="string"/></param>
        /// <param name="clientId">The clientId<see cref="string"/></param>
        /// <param name="clientSecret">The clientSecret<see cref="string"/></param>
        /// <param name="refreshToken">The refreshToken<see cref="string"/></param>
        public StubServer(string url, string clientId, string clientSecret, string refreshToken)
        {
            this._listener.Prefixes.Add(url.TrimEnd('/') + "/");
            this._client = new[] { clientId, clientSecret, refreshToken };
            this._items.Add(new JObject { ["id"] = this._rootId, ["name"] = "My Drive", ["mimeType"] = Folder, ["parents"] = new JArray() });
        }

        /// <summary>
        /// The Main: GDriveStub URL CLIENT_ID CLIENT_SECRET REFRESH_TOKEN
        /// </summary>
        /// <param name="args">The args<see cref="string[]"/></param>
        public static void Main(string[] args)
        {
            new StubServer(args[0], args[1], args[2], args[3]).Start();
            Console.WriteLine("GDriveStub listening on {0}", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// The Start
        /// </summary>
        public void Start()
        {
            this._listener.Start();
            Task.Run(this.Listen);
        }

        /// <summary>
        /// The Stop
        /// </summary>
        public void Stop()
        {
            this._listener.Close();
        }

        /// <summary>
        /// The Listen: answers one request at a time until stopped
        /// </summary>
        /// <returns>The <see cref="Task"/></returns>
        private async Task Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await this._listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                (int, object) answer;
                try
                {
                    answer = this.Route(context.Request, body.ToArray());
                }
                catch (Exception e)
                {
                    answer = Error(400, e.Message);
                }
                var bytes = answer.Item2 as byte[] ?? Encoding.UTF8.GetBytes(answer.Item2?.ToString() ?? string.Empty);
                context.Response.StatusCode = answer.Item1;
                context.Response.ContentType = answer.Item2 is JToken ? "application/json; charset=UTF-8" : "application/octet-stream";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes);
                context.Response.Close();
            }
        }

        /// <summary>
        /// The Error
        /// </summary>
        /// <param name="code">The code<see cref="int"/></param>
        /// <param name="message">The message<see cref="string"/></param>
        /// <returns>The status and its JSON error body</returns>
        private static (int, object) Error(int code, string message)
        {
            return (code, new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } });
        }

        /// <summary>
        /// The Route
        /// </summary>
        /// <param name="request">The request<see cref="HttpListenerRequest"/></param>
        /// <param name="body">The body<see cref="byte[]"/></param>
        /// <returns>The status and the body: a <see cref="JToken"/>, bytes or null</returns>
        private (int, object) Route(HttpListenerRequest request, byte[] body)
        {
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var method = request.HttpMethod;
            // The token comes from the fixed credentials alone, with no consent step, and always
            // lasts 3600 seconds.
            if (method == "POST" && path == "/oauth2/v4/token")
            {
                var form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
                if (form["client_id"] != this._client[0] || form["client_secret"] != this._client[1] || form["refresh_token"] != this._client[2] || form["grant_type"] != "refresh_token")
                {
                    return Error(400, "invalid_grant");
                }
                var token = Guid.NewGuid().ToString("N");
                this._tokens[token] = DateTime.UtcNow.AddSeconds(3600);
                return (200, new JObject { ["access_token"] = token, ["expires_in"] = 3600, ["token_type"] = "Bearer" });
            }
            var auth = request.Headers["Authorization"] ?? string.Empty;
            if (!auth.StartsWith("Bearer ") || !this._tokens.TryGetValue(auth.Substring(7), out var expires) || expires < DateTime.UtcNow)
            {
                return Error(401, "Invalid Credentials");
            }
            if (method == "GET" && path == "/drive/v2/about")
            {
                return (200, new JObject
                {
                    ["quotaBytesTotal"] = "16106127360",
                    ["quotaBytesUsedAggregate"] = this._contents.Values.Sum(c => (long)c.Length).ToString(),
                    ["rootFolderId"] = this._rootId,
                    ["user"] = new JObject { ["displayName"] = "Stub User", ["emailAddress"] = "stub@localhost" }
                });
            }
            var files = Regex.Match(path, @"^(/upload)?/drive/v3/files(?:/([^/]+))?(/export)?$");
            if (!files.Success)
            {
                return Error(404, "Not Found: " + path);
            }
            var upload = files.Groups[1].Success;
            var id = files.Groups[2].Value;
            if (id == string.Empty && method == "POST")
            {
                var (metadata, content) = upload ? Multipart(request.ContentType, body) : (JObject.Parse(Encoding.UTF8.GetString(body)), new byte[0]);
                return (200, this.Add(metadata, content));
            }
            if (id == string.Empty && method == "GET" && !upload)
            {
                // The page token here is a plain item offset, not the opaque string Google's
                // servers hand out, and pageSize is not capped.
                return this.List(request.QueryString["q"], int.Parse(request.QueryString["pageToken"] ?? "0"), int.Parse(request.QueryString["pageSize"] ?? "100"));
            }
            var item = this._items.FirstOrDefault(i => (string)i["id"] == id);
            if (item == null)
            {
                return Error(404, "File not found: " + id);
            }
            var document = (string)item["mimeType"] == "application/vnd.google-apps.document";
            if (method == "GET" && files.Groups[3].Success)
            {
                if (!document)
                {
                    return Error(403, "Export only supports Docs Editors files.");
                }
                // Only text/plain is offered, and it returns the stored bytes unchanged; Google
                // also converts Docs to other types such as PDF.
                return request.QueryString["mimeType"] == "text/plain" ? (200, this._contents[id]) : Error(400, "The requested conversion is not supported.");
            }
            if (method == "GET" && request.QueryString["alt"] == "media")
            {
                return document ? Error(403, "Only files with binary content can be downloaded. Use Export with Docs Editors files.") : (200, this._contents[id]);
            }
            if (method == "GET")
            {
                // The whole item is returned, parents included; Drive v3 returns only kind, id,
                // name and mimeType unless fields is given.
                return (200, item);
            }
            if (method == "PATCH" && upload && request.QueryString["uploadType"] == "media")
            {
                this._contents[id] = body;
                return (200, item);
            }
            if (method == "PATCH")
            {
                var patch = JObject.Parse(Encoding.UTF8.GetString(body));
                if (patch["parents"] != null)
                {
                    return Error(403, "The resource body includes fields which are not directly writable.");
                }
                foreach (var field in new[] { "name", "mimeType" })
                {
                    if (patch[field] != null && patch[field].Type != JTokenType.Null)
                    {
                        item[field] = patch[field];
                    }
                }
                var removed = (request.QueryString["removeParents"] ?? string.Empty).Split(',');
                var added = (request.QueryString["addParents"] ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries);
                item["parents"] = new JArray(item["parents"].Values<string>().Except(removed).Concat(added).Distinct());
                return (200, item);
            }
            if (method == "DELETE")
            {
                this.Remove(id);
                return (204, null);
            }
            return Error(405, "Method Not Allowed");
        }

        /// <summary>
        /// The Multipart: splits a multipart/related body into its JSON metadata and its content
        /// </summary>
        /// <param name="contentType">The contentType<see cref="string"/></param>
        /// <param name="body">The body<see cref="byte[]"/></param>
        /// <returns>The metadata and the content</returns>
        private static (JObject, byte[]) Multipart(string contentType, byte[] body)
        {
            var boundary = Regex.Match(contentType, "boundary=\"?([^\";]+)").Groups[1].Value;
            var parts = Encoding.Latin1.GetString(body).Split("--" + boundary);
            byte[] Part(string part) => Encoding.Latin1.GetBytes(part[(part.IndexOf("\r\n\r\n") + 4)..^2]);
            return (JObject.Parse(Encoding.UTF8.GetString(Part(parts[1]))), Part(parts[2]));
        }

        /// <summary>
        /// The Add: a new item in the parents given, or the root
        /// </summary>
        /// <param name="metadata">The metadata<see cref="JObject"/></param>
        /// <param name="content">The content<see cref="byte[]"/></param>
        /// <returns>The <see cref="JObject"/></returns>
        private JObject Add(JObject metadata, byte[] content)
        {
            var parents = metadata["parents"] as JArray;
            var item = new JObject
            {
                ["id"] = Guid.NewGuid().ToString("N"),
                ["name"] = metadata["name"],
                ["mimeType"] = metadata["mimeType"],
                ["parents"] = parents != null && parents.Count > 0 ? parents : new JArray(this._rootId)
            };
            this._items.Add(item);
            this._contents[(string)item["id"]] = content;
            return item;
        }

        /// <summary>
        /// The List: one page of the items that match q, terms joined by " and "
        /// </summary>
        /// <param name="q">The q<see cref="string"/></param>
        /// <param name="skip">The skip<see cref="int"/></param>
        /// <param name="pageSize">The pageSize<see cref="int"/></param>
        /// <returns>The status and the page</returns>
        private (int, object) List(string q, int skip, int pageSize)
        {
            var found = this._items.AsEnumerable();
            foreach (var term in string.IsNullOrEmpty(q) ? new string[0] : q.Split(" and "))
            {
                // Only parent and exact name or mimeType terms joined by " and " are understood;
                // Drive's query language allows many more.
                var match = Regex.Match(term.Trim(), @"^'(.*)' in parents$|^(name|mimeType) = '(.*)'$");
                if (!match.Success)
                {
                    return Error(400, "Invalid Value: " + term);
                }
                found = match.Groups[1].Success
                    ? found.Where(i => i["parents"].Values<string>().Contains(match.Groups[1].Value))
                    : found.Where(i => (string)i[match.Groups[2].Value] == match.Groups[3].Value);
            }
            var all = found.ToList();
            var page = new JObject { ["files"] = new JArray(all.Skip(skip).Take(pageSize)) };
            if (skip + pageSize < all.Count)
            {
                page["nextPageToken"] = (skip + pageSize).ToString();
            }
            return (200, page);
        }

        /// <summary>
        /// The Remove: the item and all that lies under it
        /// </summary>
        /// <param name="id">The id<see cref="string"/></param>
        private void Remove(string id)
        {
            foreach (var child in this._items.Where(i => i["parents"].Values<string>().Contains(id)).ToList())
            {
                this.Remove((string)child["id"]);
            }
            this._items.RemoveAll(i => (string)i["id"] == id);
            this._contents.Remove(id);
        }
    }
}
