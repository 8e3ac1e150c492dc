namespace jalridex.mdcs.models
{
    /// <summary>
    /// Information about the upload and scanning progress
    /// </summary>
    public sealed class Progress
    {
        /// <summary>
        /// Upload progress of the file
        /// </summary>
        public int Upload { get; set; }

        /// <summary>
        /// Scanning progress of the file
        /// </summary>
        public int Scan { get; set; }
    }
}
