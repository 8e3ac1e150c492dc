/*
 * User, password and server of an older SMB-style entry, shared by SMB, Azure Files and Dell
 * Isilon requests.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    public sealed class SmbCredentialsLegacy217 : StorageCredentialsLegacy217
    {
        [DataMember]
        public string User { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string Server { get; set; }
    }
}
