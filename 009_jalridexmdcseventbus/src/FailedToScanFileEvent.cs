/*
 * Error message for a file that failed scanning, adding ProcessingResult and Timestamp strings to
 * the inherited fields.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus
{
    [DataContract]
    public sealed class FailedToScanFileEvent : ErrorEvent
    {
        [DataMember(Name = "ProcessingResult")] public string ProcessingResult { get; set; }

        [DataMember(Name = "Timestamp")] public string Timestamp { get; set; }
    }
}
