/*
 * Wraps the Google Drive REST API as an IStorage<GDriveItem>, blocking on each HTTP call with
 * .Result. File requests go through a new HttpClient built on a shared handler that adds the
 * bearer access token, so a constructor or Ensure must set that handler before any file call.
 * Ensure reuses a GClient's stored token while it has at least ten minutes left; otherwise it
 * posts the refresh token for a new one and writes it back onto the GClient. Responses are read
 * with Newtonsoft.Json, and most failures pass through EnsureResponse, which throws
 * DORDANORException with the response body as its message.
 */
namespace DORDANOR.GDrive
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json.Serialization;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;

    using DORDANOR.Data;
    using DORDANOR.Storage;

    /// <summary>
    /// Defines the <see cref="GDriveStorage" />
    /// </summary>
    public class GDriveStorage : IStorage<GDriveItem>
    {
        /// <summary>
        /// Gets or sets the BaseUrl that every request starts from
        /// </summary>
        public static string BaseUrl { get; set; } = "https://www.googleapis.com";

        /// <summary>
        /// The CreateClient
        /// </summary>
        /// <returns>The <see cref="HttpClient"/></returns>
        private HttpClient CreateClient()
        {
            // Every file request wraps the current handler, so it carries the token that handler
            // was built with; Ensure swapping in a new handler changes the token for later calls
            // only.
            return new HttpClient(this._contextHandler);
        }

        /// <summary>
        /// Defines the _contextHandler
        /// </summary>
        private HttpMessageHandler _contextHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="GDriveStorage"/> class.
        /// </summary>
        /// <param name="accessToken">The accessToken<see cref="string"/></param>
        public GDriveStorage(string accessToken) : this(new GDriveToken { Access_Token = accessToken })
        { }

        /// <summary>
        /// Defines the _token
        /// </summary>
        private readonly GDriveToken _token = new GDriveToken();

        /// <summary>
        /// Initializes a new instance of the <see cref="GDriveStorage"/> class.
        /// </summary>
        /// <param name="token">The token<see cref="GDriveToken"/></param>
        public GDriveStorage(GDriveToken token)
        {
            // Keeps the caller's token instance, while the handler copies only the access token
            // string, so changing token.Access_Token afterwards has no effect until a new handler
            // is built.
            this._token = token;
            this._contextHandler = new GDriveHandler(this._token.Access_Token);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GDriveStorage"/> class.
        /// </summary>
        /// <param name="client">The client<see cref="GClient"/></param>
        public GDriveStorage(GClient client)
        {
            // On this path _token is still the field-initialized empty GDriveToken, and Ensure
            // fills it and creates the handler.
            this.Ensure(client);
        }

        /// <summary>
        /// The Ensure
        /// </summary>
        /// <param name="client">The client<see cref="GClient"/></param>
        public void Ensure(GClient client)
        {
            // A null or empty stored token always leads to a refresh.
            if (!string.IsNullOrEmpty(client.Token))
            {
                // The ten-minute margin refreshes before the token runs out: if it is now 12:00
                // UTC, an expiry of 12:15 passes and is reused, but an expiry of 12:05 fails and a
                // new token is fetched.
                if (client.ExpireDate >= DateTime.UtcNow.AddMinutes(10))
                {
                    this._token.Access_Token = client.Token;
                    this._contextHandler = new GDriveHandler(client.Token);
                    return;
                }
            }
            // Refresh path: the new values are copied onto the existing _token object rather than
            // replacing it, and Token_Type is not copied.
            var token = this.Token(client);
            this._token.Expires_In = token.Expires_In;
            this._token.IssueDate = token.IssueDate;
            // Writing the token and expiry back onto the GClient lets a caller persist them, so
            // the next Ensure can reuse the token.
            client.Token = this._token.Access_Token = token.Access_Token;
            // ExpireDate is IssueDate plus Expires_In seconds; a token issued at 12:00 with 3600
            // seconds expires at 13:00.
            client.ExpireDate = token.ExpireDate;
            this._contextHandler = new GDriveHandler(token.Access_Token);
        }

        /// <summary>
        /// The Token
        /// </summary>
        /// <param name="client">The client<see cref="GClient"/></param>
        /// <returns>The <see cref="GDriveToken"/></returns>
        public GDriveToken Token(GClient client)
        {
            // Uses a plain HttpClient without the bearer handler, because this call obtains the
            // token rather than presenting one.
            var tokenClient = new HttpClient();
            var tokenContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("client_id", client.ClientId),
                new KeyValuePair<string, string>("client_secret", client.ClientSecret),
                new KeyValuePair<string, string>("refresh_token", client.RefreshToken),
                new KeyValuePair<string, string>("grant_type", "refresh_token")
            });
            // The issue time is taken before the request, so the computed expiry falls earlier
            // than the server's by the round-trip time, never later.
            var issueDate = DateTime.UtcNow;
            // Sends the standard OAuth2 refresh_token grant as a form-encoded body to the token
            // path under BaseUrl.
            var response = tokenClient.PostAsync(BaseUrl + "/oauth2/v4/token", tokenContent).Result;
            response.EnsureResponse();
            // Newtonsoft matches the JSON keys access_token, expires_in and token_type to the
            // underscore properties ignoring case, while IssueDate is set just below.
            var gtoken = JsonConvert.DeserializeObject<GDriveToken>(response.Content.ReadAsStringAsync().Result);
            gtoken.IssueDate = issueDate;
            return gtoken;
        }

        /// <summary>
        /// The Create
        /// </summary>
        /// <param name="item">The item<see cref="GDriveItem"/></param>
        /// <returns>The <see cref="GDriveItem"/></returns>
        public GDriveItem Create(GDriveItem item)
        {
            var client = CreateClient();
            var url = new StringBuilder(BaseUrl + "/drive/v3/files");
            // The camelCase resolver turns MimeType into mimeType and Parents into parents, the
            // field names Drive expects in file metadata.
            var content = new StringContent(JsonConvert.SerializeObject(item, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() }), Encoding.UTF8);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var response = client.PostAsync(url.ToString(), content).Result;
            response.EnsureResponse();
            return JsonConvert.DeserializeObject<GDriveItem>(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// The Create
        /// </summary>
        /// <param name="item">The item<see cref="GDriveItem"/></param>
        /// <param name="stream">The stream<see cref="Stream"/></param>
        /// <returns>The <see cref="GDriveItem"/></returns>
        public GDriveItem Create(GDriveItem item, Stream stream)
        {
            var client = CreateClient();
            var url = new StringBuilder(BaseUrl + "/upload/drive/v3/files?uploadType=multipart");
            // Multipart/related upload: the JSON metadata part is added first and the raw file
            // bytes second, the order Drive's multipart upload reads them in.
            var content = new MultipartContent("related");
            var metadata = new StringContent(JsonConvert.SerializeObject(item, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() }), Encoding.UTF8);
            metadata.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content.Add(metadata);
            // The stream is read when the request is sent, so it must stay open until PostAsync
            // completes.
            content.Add(new StreamContent(stream));
            var response = client.PostAsync(url.ToString(), content).Result;
            response.EnsureResponse();
            return JsonConvert.DeserializeObject<GDriveItem>(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// The Delete
        /// </summary>
        /// <param name="uniqueItem">The uniqueItem<see cref="string"/></param>
        public void Delete(string uniqueItem)
        {
            var client = CreateClient();
            var url = new StringBuilder(BaseUrl + "/drive/v3/files/");
            // The id is placed straight into the path with no encoding.
            url.AppendFormat("{0}", uniqueItem);
            var response = client.DeleteAsync(url.ToString()).Result;
            response.EnsureResponse();
        }

        /// <summary>
        /// The Download
        /// </summary>
        /// <param name="uniqueItem">The uniqueItem<see cref="string"/></param>
        /// <returns>The <see cref="Stream"/></returns>
        public Stream Download(string uniqueItem)
        {
            var client = CreateClient();
            var url = new StringBuilder(BaseUrl + "/drive/v3/files/");
            url.AppendFormat("{0}", uniqueItem);
            url.Append("?alt=media");
            // GetStreamAsync throws HttpRequestException on a non-success status instead of
            // DORDANORException, and the caller owns and must dispose the returned stream.
            return client.GetStreamAsync(url.ToString()).Result;
        }

        /// <summary>
        /// The Export
        /// </summary>
        /// <param name="uniqueItem">The uniqueItem<see cref="string"/></param>
        /// <param name="mimeType">The mimeType<see cref="string"/></param>
        /// <returns>The <see cref="Stream"/></returns>
        public Stream Export(string uniqueItem, string mimeType)
        {
            var client = CreateClient();
            var url = new StringBuilder(BaseUrl + "/drive/v3/files/");
            url.AppendFormat("{0}", uniqueItem);
            url.Append("/export");
            url.Append("?alt=media");
            // Export converts a Google-native document into the requested mimeType, whereas
            // Download returns stored bytes as they are.
            url.AppendFormat("&mimeType={0}", mimeType);
            return client.GetStreamAsync(url.ToString()).Result;
        }

        /// <summary>
        /// The Exists
        /// </summary>
        /// <param name="uniqueItem">The uniqueItem<see cref="string"/></param>
        /// <returns>The <see cref="bool"/></returns>
        public bool Exists(string uniqueItem)
        {
            // Relies on Get turning a 404 into null; any other error status still throws.
            return Get(uniqueItem) != null;
        }

        /// <summary>
        /// The Get
        /// </summary>
        /// <param name="uniqueItem">The uniqueItem<see cref="string"/></param>
        /// <returns>The <see cref="GDriveItem"/></returns>
        public GDriveItem Get(string uniqueItem)
        {
            var client = CreateClient();
            var url = new StringBuilder(BaseUrl + "/drive/v3/files/");
            url.AppendFormat("{0}", uniqueItem);
            var message = client.GetAsync(url.ToString()).Result;
            // Checked before EnsureResponse so that a missing item yields null instead of an
            // exception.
            if (message.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return null;
            }
            message.EnsureResponse();
            var response = message.Content.ReadAsStringAsync().Result;
            if (string.IsNullOrWhiteSpace(response))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<GDriveItem>(response);
        }

        /// <summary>
        /// The GetPaged
        /// </summary>
        /// <param name="filter">The filter<see cref="string"/></param>
        /// <param name="page">The page<see cref="string"/></param>
        /// <param name="pageSize">The pageSize<see cref="int"/></param>
        /// <returns>The <see cref="IPagedList{GDriveItem}"/></returns>
        public IPagedList<GDriveItem> GetPaged(string filter, string page = "0", int pageSize = 100)
        {
            var client = this.CreateClient();
            var url = new StringBuilder(BaseUrl + "/drive/v3/files/?");
            url.AppendFormat("pageSize={0}", pageSize);
            // An empty page or "0" means the first page; any other value is passed through as
            // Drive's opaque page token.
            if (!string.IsNullOrEmpty(page))
            {
                if (page != "0")
                {
                    url.AppendFormat("&pageToken={0}", page);
                }
            }
            if (!string.IsNullOrEmpty(filter))
            {
                // The filter is Drive's q query text, appended without encoding;
                // GetPaged("trashed=false") builds files/?pageSize=100&q=trashed=false.
                url.AppendFormat("&q={0}", filter);
            }
            // GetStringAsync throws HttpRequestException on a non-success status rather than
            // DORDANORException.
            var response = client.GetStringAsync(url.ToString()).Result;
            var jsonData = JsonConvert.DeserializeObject<GDriveList>(response);
            // Page index 0 and a total equal to this page's item count mean PagedList holds no
            // real position; paging continues only through the NextPageToken attribute.
            var paged = new PagedList<GDriveItem>(
                jsonData.Files,
                0,
                pageSize,
                jsonData.Files.Count()
                );
            // The caller passes this value back as page to fetch the next batch; Drive omits it on
            // the last page, leaving it null.
            paged.Attributes["NextPageToken"] = jsonData.NextPageToken;
            return paged;
        }

        /// <summary>
        /// The Info
        /// </summary>
        /// <returns>The <see cref="StorageInfo"/></returns>
        public StorageInfo Info()
        {
            var client = CreateClient();
            // The v2 about response supplies quotaBytesTotal, quotaBytesUsedAggregate,
            // rootFolderId and user, which bind to GDriveInfo; its size properties then parse
            // those strings with double.Parse.
            var url = new StringBuilder(BaseUrl + "/drive/v2/about");
            var response = client.GetStringAsync(url.ToString()).Result;
            if (string.IsNullOrWhiteSpace(response))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<GDriveInfo>(response);
        }

        /// <summary>
        /// The Move
        /// </summary>
        /// <param name="item">The item<see cref="GDriveItem"/></param>
        /// <param name="destination">The destination<see cref="GDriveItem"/></param>
        public void Move(GDriveItem item, GDriveItem destination)
        {
            // Move is a rename plus reparent: the item takes the destination's name, and its
            // parents too when the destination has any, since Container is non-null only when
            // Parents is not empty.
            if (item.Name != destination.Name)
            {
                item.Name = destination.Name;
            }
            if (destination.Container != null)
            {
                item.Parents = destination.Parents;
            }
            // Update turns the new parent list into addParents and removeParents against the
            // item's current parents.
            this.Update(item);
        }

        /// <summary>
        /// The Update
        /// </summary>
        /// <param name="item">The item<see cref="GDriveItem"/></param>
        /// <returns>The <see cref="GDriveItem"/></returns>
        public GDriveItem Update(GDriveItem item)
        {
            var client = CreateClient();
            var url = new StringBuilder(string.Format(BaseUrl + "/drive/v3/files/{0}", item.Id));
            if (item.Parents.Any())
            {
                // Reads the server's current parents to diff against; if the item is not found, it
                // falls back to the item's own list, which makes both diffs empty.
                var parents = this.Get(item.Id)?.Parents ?? item.Parents;
                // Example: new parents [B] and server parents [A] give
                // ?addParents=B&removeParents=A; unchanged parents give empty values for both.
                url.AppendFormat("?addParents={0}&removeParents={1}", string.Join(",", item.Parents.Except(parents)), string.Join(",", parents.Except(item.Parents)));
            }
            var metadata = JObject.FromObject(item, JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() }));
            // Parents are dropped from the body, so parent changes travel only in the query string
            // built above.
            metadata.Remove("parents");
            var content = new StringContent(metadata.ToString(Formatting.None), Encoding.UTF8);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var response = client.PatchAsync(url.ToString(), content).Result;
            response.EnsureResponse();
            var jsonResponse = response.Content.ReadAsStringAsync().Result;
            if (string.IsNullOrWhiteSpace(jsonResponse))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<GDriveItem>(jsonResponse);
        }

        /// <summary>
        /// The Update
        /// </summary>
        /// <param name="item">The item<see cref="GDriveItem"/></param>
        /// <param name="stream">The stream<see cref="Stream"/></param>
        /// <returns>The <see cref="GDriveItem"/></returns>
        public GDriveItem Update(GDriveItem item, Stream stream)
        {
            var client = CreateClient();
            // uploadType=media replaces only the file content; no metadata is sent, so name and
            // parents stay unchanged.
            var url = new StringBuilder(string.Format(BaseUrl + "/upload/drive/v3/files/{0}?uploadType=media", item.Id));
            var content = new StreamContent(stream);
            var response = client.PatchAsync(url.ToString(), content).Result;
            response.EnsureResponse();
            var jsonResponse = response.Content.ReadAsStringAsync().Result;
            if (string.IsNullOrWhiteSpace(jsonResponse))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<GDriveItem>(jsonResponse);
        }
    }

    /// <summary>
    /// Defines the <see cref="HttpResponseMessageExtensions" />
    /// </summary>
    internal static class HttpResponseMessageExtensions
    {
        /// <summary>
        /// The EnsureResponse
        /// </summary>
        /// <param name="response">The response<see cref="HttpResponseMessage"/></param>
        public static void EnsureResponse(this HttpResponseMessage response)
        {
            // Any 2xx status passes; otherwise the response body, typically Drive's JSON error,
            // becomes the exception message.
            if (response.IsSuccessStatusCode)
            {
                return;
            }
            throw new DORDANORException(response.Content.ReadAsStringAsync().Result);
        }
    }
}
