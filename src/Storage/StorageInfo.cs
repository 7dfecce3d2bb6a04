namespace DORDANOR.Storage
{
    using System;

    /// <summary>
    /// Defines the <see cref="StorageInfo" />
    /// </summary>
    [Serializable]
    public abstract class StorageInfo
    {
        /// <summary>
        /// Gets the RootContainer
        /// </summary>
        public abstract string RootContainer { get; }

        /// <summary>
        /// Gets the SizeInBytes
        /// </summary>
        public abstract double SizeInBytes { get; }

        /// <summary>
        /// Gets the UsedInBytes
        /// </summary>
        public abstract double UsedInBytes { get; }
    }
}
