/*
 * Helpers that branch on the concrete subtype of a discovery request and return neutral values for
 * every other subtype, plus one that copies a directory's depth into a finished-request result.
 */
namespace jalridex.mdss.discovery
{
    public static class DiscoveryInformationExtensions
    {
        public static ObjectDiscoveryType? GetObjectDiscoveryType(this DiscoveryInformation discoveryInformation)
        {
            if (discoveryInformation is ObjectDiscoveryInformation objectDiscoveryInformation)
            {
                // Undefined is reported as null, so callers get the same answer as for a request
                // that is not object discovery.
                return objectDiscoveryInformation.ObjectDiscoveryType == ObjectDiscoveryType.Undefined ? null : objectDiscoveryInformation.ObjectDiscoveryType;
            }

            return null;
        }

        public static bool IsObjectRediscovery(this DiscoveryInformation discoveryInformation) =>
            discoveryInformation is ObjectDiscoveryInformation;

        public static string? GetFolderDetails(this DiscoveryInformation discoveryInformation)
        {
            if (discoveryInformation is DirectoryDiscoveryInformation directoryDiscoveryInformation)
            {
                return directoryDiscoveryInformation.DirectoryDetails;
            }

            // Non-directory requests get an empty string, not null, despite the nullable return
            // type.
            return String.Empty;
        }

        /// <summary>
        /// A listed folder below the root carries its depth and is no longer flagged as root, so
        /// the discovery service can record it for the delete-empty-folders remediation.
        /// </summary>
        public static void SetFolderDepth(this DiscoveryRequestFinishedInformation discoveryRequestFinishedInformation, DiscoveryInformation discoveryInformation)
        {
            // Only a folder below the root (Depth above zero) with non-empty current folder
            // details changes the result: Depth 2 sets Depth to 2 and clears the flag, while a
            // root at Depth 0 keeps the defaults of 0 and true.
            if (discoveryInformation is DirectoryDiscoveryInformation { Depth: > 0 } directoryDiscoveryInformation && !string.IsNullOrEmpty(discoveryRequestFinishedInformation.CurrentFolderDetails))
            {
                discoveryRequestFinishedInformation.Depth = directoryDiscoveryInformation.Depth;
                discoveryRequestFinishedInformation.EmptyFolderOrRoot = false;
            }
        }
    }
}
