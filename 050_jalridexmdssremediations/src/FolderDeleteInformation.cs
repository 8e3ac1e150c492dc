namespace jalridex.mdss.remediations
{
    /// <summary>
    /// Represents information required to delete a folder from a storage.
    /// </summary>
    public sealed class FolderDeleteInformation
    {
        /// <summary>
        /// Gets or sets the storage where the folder is located.
        /// </summary>
        public required StorageMessage Storage { get; set; }

        /// <summary>
        /// Gets or sets the paths of the folders to be deleted.
        /// </summary>
        public required IEnumerable<string> FolderPaths { get; set; }

        /// <summary>
        /// Gets or sets the account information associated with the storage.
        /// </summary>
        public required AccountMessage Account { get; set; }
    }
}
