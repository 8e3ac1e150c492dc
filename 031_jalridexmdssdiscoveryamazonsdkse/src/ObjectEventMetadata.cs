/*
 * Carries the object path taken from a real-time event. The constructor rejects a null path.
 */
using System;
using System.Runtime.Serialization;

namespace jalridex.mdss.discovery.amazonsdk.service;

[DataContract]
public sealed class ObjectEventMetadata(string objectPath)
{
    [DataMember]
    public string ObjectPath { get; set; } = objectPath ?? throw new ArgumentNullException(nameof(objectPath));
}
