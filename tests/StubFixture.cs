namespace DORDANOR.GDrive.Tests
{
    using System;
    using System.Net;
    using System.Net.Sockets;

    using GDriveStub;

    /// <summary>
    /// Defines the <see cref="StubFixture" />: the stand-in server on a free loopback port, with GDriveStorage pointed at it
    /// </summary>
    public class StubFixture : IDisposable
    {
        /// <summary>
        /// Defines the _server
        /// </summary>
        private readonly StubServer _server;

        /// <summary>
        /// Initializes a new instance of the <see cref="StubFixture"/> class.
        /// </summary>
        public StubFixture()
        {
            // Port 0 makes the system pick a free loopback port for the server to reuse.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            // BaseUrl is static, so it must be set before any GDriveStorage is built.
            GDriveStorage.BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
            // The port is freed here so that the HttpListener can bind it.
            free.Stop();
            this._server = new StubServer(GDriveStorage.BaseUrl, "test-id", "test-secret", "test-refresh");
            this._server.Start();
        }

        /// <summary>
        /// The Client: a client with the stub's credentials and no stored token
        /// </summary>
        /// <returns>The <see cref="GClient"/></returns>
        public GClient Client()
        {
            // Each call gives a new client, so a test may change its token or expiry without
            // affecting others.
            return new GClient { ClientId = "test-id", ClientSecret = "test-secret", RefreshToken = "test-refresh" };
        }

        /// <summary>
        /// The Dispose
        /// </summary>
        public void Dispose()
        {
            this._server.Stop();
        }
    }
}
