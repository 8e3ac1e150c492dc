/*
 * Data contract mapping an event's JSON "name" field onto ObjectPath.
 */
using System.Runtime.Serialization;

namespace jalridex.mdss.discovery.azureblob.service
{
    [DataContract]
    public sealed class ObjectEventMetadata
    {
        [DataMember(Name = "name")]
        public string ObjectPath { get; set; }
    }
}
