/*
 * Runs each public GDriveStorage call against the StubServer that StubFixture starts once for the
 * whole class. xUnit builds a new instance of this class for every test, but all tests share one
 * server and its in-memory items. Tests therefore create their own items and compare values before
 * and after a change rather than counting everything on the server. Upload and Read pair up:
 * content goes in as UTF-8 and comes back as a string through the same encoding.
 */
namespace DORDANOR.GDrive.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;

    using DORDANOR.Storage;
    using Xunit;

    /// <summary>
    /// Defines the <see cref="GDriveStorageTests" />: each public call of GDriveStorage against the stand-in server
    /// </summary>
    public class GDriveStorageTests : IClassFixture<StubFixture>
    {
        /// <summary>
        /// Defines the Folder mimeType
        /// </summary>
        private const string Folder = "application/vnd.google-apps.folder";

        /// <summary>
        /// Defines the _fixture
        /// </summary>
        private readonly StubFixture _fixture;

        /// <summary>
        /// Defines the _storage, signed in with a client
        /// </summary>
        private readonly GDriveStorage _storage;

        /// <summary>
        /// Initializes a new instance of the <see cref="GDriveStorageTests"/> class.
        /// </summary>
        /// <param name="fixture">The fixture<see cref="StubFixture"/></param>
        public GDriveStorageTests(StubFixture fixture)
        {
            this._fixture = fixture;
            // The constructor takes the fixture client, so each test's storage starts with a
            // freshly refreshed token.
            this._storage = new GDriveStorage(fixture.Client());
        }

        /// <summary>
        /// The Upload
        /// </summary>
        private GDriveItem Upload(string name, string content, string mimeType = null, params string[] parents)
        {
            // With no parents passed, Parents is an empty array, and the stub's Add then files the
            // item under the root folder.
            return this._storage.Create(new GDriveItem { Name = name, MimeType = mimeType, Parents = parents }, new MemoryStream(Encoding.UTF8.GetBytes(content)));
        }

        /// <summary>
        /// The Read
        /// </summary>
        private static string Read(Stream stream)
        {
            // StreamReader defaults to UTF-8, matching the encoding Upload writes with.
            return new StreamReader(stream).ReadToEnd();
        }

        [Fact]
        public void SignInWithClientRefreshesTheTokenIntoTheClient()
        {
            var client = this._fixture.Client();
            var storage = new GDriveStorage(client);
            Assert.False(string.IsNullOrEmpty(client.Token));
            // The stub grants tokens for 3600 seconds, so an expiry more than 50 minutes away
            // shows the client took its expiry from the token response.
            Assert.True(client.ExpireDate > DateTime.UtcNow.AddMinutes(50));
            Assert.NotNull(storage.Info());
        }

        [Fact]
        public void EnsureKeepsAValidTokenAndRefreshesAnExpiredOne()
        {
            var client = this._fixture.Client();
            // Ensure on a client without a token fills it in; the next lines check that a new
            // storage keeps that still-valid token.
            this._storage.Ensure(client);
            var valid = client.Token;
            var storage = new GDriveStorage(client);
            Assert.Equal(valid, client.Token);
            Assert.NotNull(storage.Info());
            // Moving the expiry to five minutes ahead is expected to make Ensure fetch a new
            // token, even though the old one still works on the stub.
            client.ExpireDate = DateTime.UtcNow.AddMinutes(5);
            storage.Ensure(client);
            Assert.NotEqual(valid, client.Token);
            Assert.NotNull(storage.Info());
        }

        [Fact]
        public void WrongRefreshTokenGivesException()
        {
            var client = this._fixture.Client();
            client.RefreshToken = "wrong";
            // The stub answers a mismatched refresh token with 400 invalid_grant, which the test
            // expects to surface as DORDANORException.
            Assert.Throws<DORDANORException>(() => this._storage.Token(client));
        }

        [Fact]
        public void SignInWithAccessTokenCarriesItOnEveryCall()
        {
            var storage = new GDriveStorage(this._storage.Token(this._fixture.Client()).Access_Token);
            Assert.Equal("signed", storage.Create(new GDriveItem { Name = "signed" }).Name);
            // "not-issued" is not among the stub's issued tokens, so the stub answers 401.
            Assert.Throws<DORDANORException>(() => new GDriveStorage("not-issued").Create(new GDriveItem { Name = "x" }));
        }

        [Fact]
        public void CreateFolderAndFileInTheRootOrTheParentsGiven()
        {
            var root = this._storage.Info().RootContainer;
            var folder = this._storage.Create(new GDriveItem { Name = "folder", MimeType = Folder });
            // No MimeType is given, so the test expects the item to count as a file; the folder
            // had no parents, so the stub placed it in the root.
            var file = this._storage.Create(new GDriveItem { Name = "file", Parents = new[] { folder.Id } });
            Assert.Equal(StorageItemType.Folder, folder.Type);
            Assert.Equal(root, folder.Container.Id);
            Assert.Equal(StorageItemType.File, file.Type);
            Assert.Equal(folder.Id, file.Container.Id);
        }

        [Fact]
        public void UploadKeepsTheContent()
        {
            var before = this._storage.Info().UsedInBytes;
            var file = this.Upload("upload.txt", "12345");
            Assert.Equal("upload.txt", file.Name);
            // The stub reports used bytes as the sum of all stored content lengths, and "12345" is
            // 5 UTF-8 bytes, so usage grows by exactly 5.
            Assert.Equal(before + 5, this._storage.Info().UsedInBytes);
        }

        [Fact]
        public void GetAndExistsForAnItemAndAnUnknownId()
        {
            var file = this.Upload("get.txt", "x", "text/plain");
            var got = this._storage.Get(file.Id);
            Assert.Equal(new[] { file.Id, "get.txt", "text/plain" }, new[] { got.Id, got.Name, got.MimeType });
            Assert.True(this._storage.Exists(file.Id));
            // The stub answers 404 for an unknown id; Get is expected to turn this into null and
            // Exists into false, while Delete throws.
            Assert.Null(this._storage.Get("unknown"));
            Assert.False(this._storage.Exists("unknown"));
        }

        [Fact]
        public void GetPagedFiltersAndGivesTheNextPageByItsToken()
        {
            var folder = this._storage.Create(new GDriveItem { Name = "paged", MimeType = Folder });
            var names = new[] { "a", "b", "c" }.Select(n => this.Upload(n, n, null, folder.Id).Name).ToArray();
            var filter = string.Format("'{0}' in parents", folder.Id);
            // Worked case: three items with page size 2. The stub returns a and b with
            // nextPageToken "2". The next call skips 2 and returns c, and since 2 + 2 is not below
            // 3, no token is set. Order follows creation because the stub keeps items in creation
            // order.
            var first = this._storage.GetPaged(filter, "0", 2);
            var second = this._storage.GetPaged(filter, first.Attributes["NextPageToken"], 2);
            Assert.Equal(names, first.Concat(second).Select(i => i.Name));
            Assert.Null(second.Attributes["NextPageToken"]);
            // The stub splits the filter on " and ", so the parent term and the name term must
            // both match.
            Assert.Equal("b", this._storage.GetPaged(filter + " and name = 'b'").Single().Name);
        }

        [Fact]
        public void DownloadGivesTheContent()
        {
            Assert.Equal("downloaded", Read(this._storage.Download(this.Upload("down.txt", "downloaded").Id)));
        }

        [Fact]
        public void ExportGivesADocumentAsTheTypeAsked()
        {
            var doc = this.Upload("doc", "exported", "application/vnd.google-apps.document");
            // The stub exports only Docs-type items, and only as text/plain, returning the stored
            // bytes.
            Assert.Equal("exported", Read(this._storage.Export(doc.Id, "text/plain")));
        }

        [Fact]
        public void UpdateStoresTheNewName()
        {
            var file = this.Upload("old.txt", "x");
            file.Name = "new.txt";
            Assert.Equal("new.txt", this._storage.Update(file).Name);
            Assert.Equal("new.txt", this._storage.Get(file.Id).Name);
        }

        [Fact]
        public void UpdateWithStreamReplacesTheContent()
        {
            var file = this.Upload("replace.txt", "before");
            this._storage.Update(file, new MemoryStream(Encoding.UTF8.GetBytes("after")));
            Assert.Equal("after", Read(this._storage.Download(file.Id)));
        }

        [Fact]
        public void MoveTakesTheDestinationsNameAndParents()
        {
            var target = this._storage.Create(new GDriveItem { Name = "target", MimeType = Folder });
            var file = this.Upload("moving.txt", "x");
            // The destination item carries the new name and parents; the test expects Move to
            // apply both to the moved file's id.
            this._storage.Move(file, new GDriveItem { Name = "moved.txt", Parents = new[] { target.Id } });
            var moved = this._storage.Get(file.Id);
            Assert.Equal("moved.txt", moved.Name);
            Assert.Equal(target.Id, moved.Container.Id);
        }

        [Fact]
        public void DeleteRemovesTheItemAndRefusesAnUnknownId()
        {
            var file = this.Upload("delete.txt", "x");
            this._storage.Delete(file.Id);
            Assert.False(this._storage.Exists(file.Id));
            // After the first delete the stub answers 404 for this id, so a second Delete is
            // expected to throw.
            Assert.Throws<DORDANORException>(() => this._storage.Delete(file.Id));
        }

        [Fact]
        public void InfoGivesRootQuotaAndUser()
        {
            var info = (GDriveInfo)this._storage.Info();
            Assert.Equal(StorageItemType.Folder, this._storage.Get(info.RootContainer).Type);
            // The stub reports a fixed total quota against the summed content lengths.
            Assert.True(info.SizeInBytes > info.UsedInBytes);
            Assert.False(string.IsNullOrEmpty(info.User.EmailAddress));
        }
    }
}
