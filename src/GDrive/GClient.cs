namespace DORDANOR.GDrive
{
    using System;

    /// <summary>
    /// Defines the <see cref="GClient" />
    /// </summary>
    public class GClient
    {
        /// <summary>
        /// Gets or sets the Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the ClientId
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Gets or sets the ClientSecret
        /// </summary>
        public string ClientSecret { get; set; }

        /// <summary>
        /// Gets or sets the Token
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Gets or sets the ExpireDate
        /// </summary>
        public DateTime ExpireDate { get; set; }

        /// <summary>
        /// Gets or sets the RefreshToken
        /// </summary>
        public string RefreshToken { get; set; }

        /// <summary>
        /// Gets or sets the CreatedBy
        /// </summary>
        public string CreatedBy { get; set; }
    }
}
