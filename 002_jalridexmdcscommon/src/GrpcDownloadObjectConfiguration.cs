namespace jalridex.mdcs.common
{
    /// <summary>
    /// Configuration for gRPC download object operations.
    /// </summary>
    [Serializable]
    public sealed record GrpcDownloadObjectConfiguration
    {
        /// <summary>
        /// Callers must set this when creating the record; no range is checked here.
        /// </summary>
        public required int Protocol { get; init; }
    }
}
