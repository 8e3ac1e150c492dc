namespace jalridex.mdcs.azureblob
{
    /// <summary>
    /// Hands out the two request groups: container and blob listing, and per-blob operations. Both
    /// creation methods take no arguments, so credentials and names come in with each request call.
    /// </summary>
    public interface IAzureBlobRequestsFactory
    {
        /// <summary>
        /// Creates a request for creating a container.
        /// </summary>
        /// <returns>An instance of the <see cref="IContainerRequests"/> interface.</returns>
        IContainerRequests CreateContainerRequest();

        /// <summary>
        /// Creates a new instance of the <see cref="IBlobRequests"/> interface.
        /// </summary>
        /// <returns>An instance of the <see cref="IBlobRequests"/> interface.</returns>
        IBlobRequests CreateBlobRequest();
    }
}
