/*
 * Event bus message that asks for a storage connection test. It pairs a storage metadata string
 * with the protocol information, and null is rejected for either. The properties are internal, but
 * DataContract serialization includes non-public members marked DataMember, so both still go out
 * under the given names.
 */
using System;
using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Event used to test a connection based on the type of <see cref="jalridex.mdcs.models.Storage"/>
/// </summary>
[DataContract]
internal sealed class TestStorageConnectionRpcEvent : EventBusInternalMessage
{
    internal TestStorageConnectionRpcEvent(string storageMetadata, TestStorageConnectionInformation testStorageConnectionInformation)
    {
        StorageMetadata = storageMetadata ?? throw new ArgumentNullException(nameof(storageMetadata));
        TestStorageConnectionInformation = testStorageConnectionInformation ?? throw new ArgumentNullException(nameof(testStorageConnectionInformation));    
    }
        
    [DataMember(Name= "StorageMetadata")]
    internal string StorageMetadata { get; set; }

    [DataMember(Name = "TestStorageConnectionInformation")]
    internal TestStorageConnectionInformation TestStorageConnectionInformation { get; set; }
}
