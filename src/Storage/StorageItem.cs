namespace DORDANOR.Storage
{
    using System;

    /// <summary>
    /// Defines the <see cref="StorageItem" />
    /// </summary>
    [Serializable]
    public class StorageItem
    {
        /// <summary>
        /// Gets or sets the Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the Type
        /// </summary>
        public virtual StorageItemType Type { get; }

        /// <summary>
        /// Gets the Container
        /// </summary>
        public virtual StorageItem Container { get; }
    }
}
