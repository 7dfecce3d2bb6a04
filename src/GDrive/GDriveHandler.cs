namespace DORDANOR.GDrive
{
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Defines the <see cref="GDriveHandler" />
    /// </summary>
    internal class GDriveHandler : HttpClientHandler
    {
        private string AccessToken { get; set;  }

        /// <summary>
        /// Initializes a new instance of the <see cref="GDriveHandler"/> class.
        /// </summary>
        /// <param name="accessToken">The accessToken<see cref="string"/></param>
        public GDriveHandler(string accessToken)
        {
            // A null token becomes an empty string, so the header below can always be built;
            // requests then go out with an empty bearer value.
            this.AccessToken = accessToken ?? string.Empty;
        }

        /// <summary>
        /// The SendAsync
        /// </summary>
        /// <param name="request">The request<see cref="HttpRequestMessage"/></param>
        /// <param name="cancellationToken">The cancellationToken<see cref="CancellationToken"/></param>
        /// <returns>The <see cref="Task{HttpResponseMessage}"/></returns>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // This overwrites any Authorization header already on the request, so every request
            // through this handler carries the token fixed at construction.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", AccessToken);
            return base.SendAsync(request, cancellationToken);
        }
    }
}
