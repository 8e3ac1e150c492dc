/*
 * Holds the result of one discovery request: its finished state, the folder that was listed, the
 * subfolders found and the error messages, plus a depth, a root-or-empty flag and a discovery
 * time. Static factories build the common outcomes, and each one supplies all three required
 * members. SetFolderDepth in the extensions later adjusts Depth and EmptyFolderOrRoot for folders
 * below the root.
 */
using jalridex.mdcs.common;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.discovery
{
    [Serializable]
    public sealed class DiscoveryRequestFinishedInformation
    {
        /// <summary>
        /// Expression-bodied, so each read builds a new instance; it carries the NotApplicable
        /// state together with the internal-discovery error.
        /// </summary>
        public static DiscoveryRequestFinishedInformation DefaultInstance =>
            new DiscoveryRequestFinishedInformation
            {
                DiscoveryRequestFinishedState = DiscoveryRequestFinishedState.NotApplicable,
                CurrentFolderDetails = string.Empty,
                SubFolders = [],
                Errors = ProcessErrorMessage.InternalDiscovery
            };

        public DiscoveryRequestFinishedInformation() { }

        [SetsRequiredMembers]
        public DiscoveryRequestFinishedInformation(DiscoveryRequestFinishedState state, string? currentFolderDetails = null, IEnumerable<string>? subFolders = null)
        {
            DiscoveryRequestFinishedState = state;
            CurrentFolderDetails = currentFolderDetails ?? string.Empty;
            SubFolders = subFolders ?? [];
            Errors = new List<string>();
        }

        /// <summary>
        /// Stays true unless SetFolderDepth sees a folder below the root.
        /// </summary>
        [DefaultValue(true)]
        public bool EmptyFolderOrRoot { get; set; } = true;

        public DiscoveryRequestFinishedState DiscoveryRequestFinishedState { get; init; }

        public required string CurrentFolderDetails { get; init; }

        public required IEnumerable<string> SubFolders { get; init; }

        public required IList<string> Errors { get; init; }

        public int Depth { get; set; }

        public DateTime? FolderDiscoveredTime { get; set; }

        public static DiscoveryRequestFinishedInformation FileDiscovered(DiscoveryInformation discoveryInformation) =>
            new DiscoveryRequestFinishedInformation
            {
                DiscoveryRequestFinishedState = discoveryInformation.GetDiscoveryRequestFinishedState(DiscoveryRequestFinishedBasicState.Completed),
                CurrentFolderDetails = string.Empty,
                SubFolders = [],
                Errors = new List<string>()
            };

        public static DiscoveryRequestFinishedInformation FileNotFound(string objectPath, DiscoveryInformation? discoveryInformation = null) =>
            new DiscoveryRequestFinishedInformation
            {
                DiscoveryRequestFinishedState = discoveryInformation == null
                    ? DiscoveryRequestFinishedState.NotApplicable
                    : discoveryInformation.GetDiscoveryRequestFinishedState(DiscoveryRequestFinishedBasicState.Failed),
                CurrentFolderDetails = string.Empty,
                SubFolders = [],
                Errors = ProcessErrorMessage.Format(ProcessErrorType.Internal, new FileNotFoundException("File not found: " + objectPath))
            };

        public static DiscoveryRequestFinishedInformation DiscoveryStateCancelled() =>
            new DiscoveryRequestFinishedInformation
            {
                DiscoveryRequestFinishedState = DiscoveryRequestFinishedState.Cancelled,
                CurrentFolderDetails = string.Empty,
                SubFolders = [],
                Errors = new List<string>()
            };

        /// <summary>
        /// Formats an exception as internal-type error messages, in the shape the Errors member
        /// takes.
        /// </summary>
        public static IList<string> DiscoveryError(Exception ex) =>
            ProcessErrorMessage.Format(ProcessErrorType.Internal, ex);
    }
}
