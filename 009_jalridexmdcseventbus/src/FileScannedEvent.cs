/*
 * File message that adds a FileDownloadInformation object and the ProcessingResult, ScanDataId,
 * CdrConvertedDestination and CoreSessionCookie strings to the inherited FileId and
 * MetaDefenderCoreId. Its Timestamp is kept as a string, not a DateTime.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.file.operations;

namespace jalridex.mdcs.eventbus
{
    [DataContract]
    public sealed class FileScannedEvent: FileEvent
    {
        [DataMember(Name = "FileDownloadInformation")] public FileDownloadInformation FileDownloadInformation { get; set; }
        
        [DataMember(Name = "ProcessingResult")] public string ProcessingResult { get; set; }

        [DataMember(Name = "ScanDataId")] public string ScanDataId { get; set; }

        [DataMember(Name = "CdrConvertedDestination")]
        public string CdrConvertedDestination { get; set; }

        [DataMember(Name = "CoreSessionCookie")]
        public string CoreSessionCookie { get; set; }

        [DataMember(Name = "Timestamp")] public string Timestamp { get; set; }
    }
}
