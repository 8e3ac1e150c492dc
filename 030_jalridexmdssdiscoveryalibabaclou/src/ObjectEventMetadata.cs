/*
 * Data-contract message holding the path of an object named by a storage event; the constructor
 * rejects a null path.
 */
using System;
using System.Runtime.Serialization;

namespace jalridex.mdss.discovery.alibabacloud.service;

[DataContract]
public sealed class ObjectEventMetadata
{
    public ObjectEventMetadata(string objectPath)
    {
        ObjectPath = objectPath ?? throw new ArgumentNullException(nameof(objectPath));
    }

    [DataMember] public string ObjectPath { get; set; }
}
