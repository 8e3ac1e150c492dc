/*
 * Maps a serialized member named "name" onto ObjectPath.
 */
using System.Runtime.Serialization;

namespace jalridex.mdss.discovery.googlecloud.service;

[DataContract]
public sealed class ObjectEventMetadata
{
    [DataMember(Name = "name")] 
    public string ObjectPath { get; set; }
}
