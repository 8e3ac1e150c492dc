/*
 * Share path of an older SMB, Azure Files or Dell Isilon source.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    public sealed class SmbSourceLegacy217 : StorageSourceLegacy217
    {
        [DataMember]
        public string SharePath { get; set; }
    }
}
