/*
 * Holds the container name of an older-format Azure Blob source entry.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    public sealed class AzureBlobSourceLegacy217 : StorageSourceLegacy217
    {
        [DataMember]
        public string Container { get; set; }
    }
}
