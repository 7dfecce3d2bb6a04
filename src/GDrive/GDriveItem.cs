namespace DORDANOR.GDrive
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using DORDANOR.Storage;

    /// <summary>
    /// Defines the <see cref="GDriveItem" />
    /// </summary>
    [Serializable]
    public class GDriveItem : StorageItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GDriveItem"/> class.
        /// </summary>
        public GDriveItem()
        {
            // Parents starts empty so Container and Update can call Any() without a null check; a
            // JSON null for parents would still replace it.
            this.Parents = new List<string>();
        }

        /// <summary>
        /// Gets or sets the MimeType
        /// </summary>
        public string MimeType { get; set; }

        /// <summary>
        /// Gets the Type
        /// </summary>
        public override StorageItemType Type
        {
            get
            {
                if (this.MimeType == null)
                {
                    return StorageItemType.File;
                }
                // Only the Drive folder MIME type, compared case-insensitively, makes a folder. A
                // null or any other type counts as a file.
                if (this.MimeType.Equals("application/vnd.google-apps.folder", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    return StorageItemType.Folder;
                }
                return StorageItemType.File;
            }
        }

        /// <summary>
        /// Gets the Container
        /// </summary>
        [JsonIgnore]
        public override StorageItem Container
        {
            get
            {
                if (!Parents.Any())
                {
                    return null;
                }

                // Only the first parent is used, and the result carries nothing but its Id.
                // JsonIgnore keeps this computed value out of serialized metadata.
                return new StorageItem { Id = Parents.FirstOrDefault() };
            }
        }

        /// <summary>
        /// Gets or sets the Parents
        /// </summary>
        public IEnumerable<string> Parents { get; set;  }
    }
}
