namespace DORDANOR.GDrive
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Defines the <see cref="GDriveList" />
    /// </summary>
    [Serializable]
    public class GDriveList
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GDriveList"/> class.
        /// </summary>
        public GDriveList()
        {
            // Files starts empty so a response without a files key still yields an empty sequence,
            // and Count() in GetPaged does not fail.
            this.Files = new List<GDriveItem>();
        }

        /// <summary>
        /// Gets or sets the NextPageToken
        /// </summary>
        public string NextPageToken { get; set; }

        /// <summary>
        /// Gets or sets the Files
        /// </summary>
        public IEnumerable<GDriveItem> Files { get; set; }
    }
}
