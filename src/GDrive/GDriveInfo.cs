namespace DORDANOR.GDrive
{
    using System;

    using DORDANOR.Storage;

    /// <summary>
    /// Defines the <see cref="GDriveUser" />
    /// </summary>
    [Serializable]
    public class GDriveUser
    {
        /// <summary>
        /// Gets or sets the DisplayName
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the EmailAddress
        /// </summary>
        public string EmailAddress { get; set; }
    }

    /// <summary>
    /// Defines the <see cref="GDriveInfo" />
    /// </summary>
    [Serializable]
    public class GDriveInfo : StorageInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GDriveInfo"/> class.
        /// </summary>
        public GDriveInfo()
        {
            // User starts non-null so callers can read its fields when the JSON omits a user
            // block; an explicit null in the JSON still replaces it.
            User = new GDriveUser();
        }
        /// <summary>
        /// Gets or sets the QuotaBytesTotal
        /// </summary>
        public string QuotaBytesTotal { get; set; }

        /// <summary>
        /// Gets or sets the QuotaBytesUsedAggregate
        /// </summary>
        public string QuotaBytesUsedAggregate { get; set; }

        /// <summary>
        /// Gets or sets the RootFolderId
        /// </summary>
        public string RootFolderId { get; set; }

        /// <summary>
        /// Gets or sets the User
        /// </summary>
        public GDriveUser User { get; set; }

        /// <summary>
        /// Gets the RootContainer
        /// </summary>
        public override string RootContainer
        {
            get
            {
                return RootFolderId;
            }
        }

        /// <summary>
        /// Gets the SizeInBytes
        /// </summary>
        public override double SizeInBytes
        {
            get
            {
                // The quota arrives as a string. double.Parse uses the current culture and throws
                // on null or non-numeric text; "1024" gives 1024.0.
                return double.Parse(QuotaBytesTotal);
            }
        }

        /// <summary>
        /// Gets the UsedInBytes
        /// </summary>
        public override double UsedInBytes
        {
            get
            {
                // This follows the same parsing rules as SizeInBytes, so a missing used-quota
                // value throws rather than reading as zero.
                return double.Parse(QuotaBytesUsedAggregate);
            }
        }
    }
}
