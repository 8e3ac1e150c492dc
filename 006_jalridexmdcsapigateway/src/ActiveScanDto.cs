/*
 * Serializable view of a running scan. It holds the ScanDto fields plus the service and storage
 * names, the file being processed and the discovery state; ActiveFileDto describes one file.
 */
using jalridex.mdcs.models;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class ActiveScanDto : ScanDto
    {
        [DataMember]
        public string ServiceName { get; set; }

        [DataMember]
        public string StorageName { get; set; }

        [DataMember]
        public ActiveFileDto ActiveFileDto { get; set; }

        [DataMember]
        public string CurrentProcessingFilePath { get; set; }

        [DataMember]
        public string CurrentProcessingFileProgress { get; set; }

        [DataMember]
        public DiscoveryState DiscoveryState { get; set; }
    }

    [DataContract]
    public sealed class ActiveFileDto
    {
        #region Properties
        /// <summary>
        /// Builds a new instance on every access, with empty id and name and zero progress. A
        /// caller can therefore fill it in or change it without affecting other callers.
        /// </summary>
        internal static ActiveFileDto Empty => new() { Id = string.Empty, Name = string.Empty ,Progress = 0 };

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Progress { get; set; }
        #endregion
    }
}
