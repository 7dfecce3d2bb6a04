namespace DORDANOR.GDrive.Example
{
    using System;
    using System.IO;

    /// <summary>
    /// Defines the <see cref="Program" />: uploads a file into a new folder and lists that folder
    /// </summary>
    public class Program
    {
        /// <summary>
        /// The Main: Example BASE_URL CLIENT_ID CLIENT_SECRET REFRESH_TOKEN FILE
        /// </summary>
        /// <param name="args">The args<see cref="string[]"/></param>
        public static void Main(string[] args)
        {
            // BaseUrl is static and must be set before the storage is built, because building it
            // with a client signs in at once.
            GDriveStorage.BaseUrl = args[0];
            var storage = new GDriveStorage(new GClient { ClientId = args[1], ClientSecret = args[2], RefreshToken = args[3] });
            var folder = storage.Create(new GDriveItem { Name = "example", MimeType = "application/vnd.google-apps.folder" });
            Console.WriteLine("folder {0} {1}", folder.Id, folder.Name);
            using (var stream = File.OpenRead(args[4]))
            {
                // Parents puts the file in the new folder; with no parents it would go to the
                // root.
                var file = storage.Create(new GDriveItem { Name = Path.GetFileName(args[4]), Parents = new[] { folder.Id } }, stream);
                Console.WriteLine("file {0} {1}", file.Id, file.Name);
            }
            // Only the first page is listed, up to the default page size of 100.
            foreach (var item in storage.GetPaged(string.Format("'{0}' in parents", folder.Id)))
            {
                Console.WriteLine("listed {0} {1} {2}", item.Id, item.Name, item.Type);
            }
            Console.WriteLine("used bytes {0}", storage.Info().UsedInBytes);
        }
    }
}
