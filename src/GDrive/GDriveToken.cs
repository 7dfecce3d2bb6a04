namespace DORDANOR.GDrive
{
    using System;

    /// <summary>
    /// Defines the <see cref="GDriveToken" />
    /// </summary>
    [Serializable]
    public class GDriveToken
    {
        /// <summary>
        /// Gets or sets the Access_Token
        /// </summary>
        public string Access_Token { get; set; }

        /// <summary>
        /// Gets or sets the Expires_In
        /// </summary>
        public int Expires_In { get; set; }

        /// <summary>
        /// Gets or sets the Token_Type
        /// </summary>
        public string Token_Type { get; set; }

        /// <summary>
        /// Gets or sets the IssueDate
        /// </summary>
        public DateTime IssueDate { get; set; }

        /// <summary>
        /// Gets the ExpireDate
        /// </summary>
        public DateTime ExpireDate
        {
            get
            {
                // The expiry is counted from the local issue time. IssueDate 12:00:00 with
                // Expires_In 3600 gives 13:00:00, and Expires_In 0 makes the token expire when
                // issued.
                return this.IssueDate.AddSeconds(this.Expires_In);
            }
        }
    }
}
