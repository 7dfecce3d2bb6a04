namespace DORDANOR.Storage
{
    /// <summary>
    /// Defines the StorageItemType
    /// </summary>
    public enum StorageItemType
    {
        /// <summary>
        /// Defines the File
        /// </summary>
        File,

        /// <summary>
        /// Defines the Folder
        /// </summary>
        Folder
    }
}
