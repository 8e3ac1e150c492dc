/*
 * Request body naming one file by path, together with a user name and a group name, all serialized
 * strings.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class BoxFileParameters
    {
        [DataMember]
        public string FilePath { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string GroupName { get; set; }
    }
}
