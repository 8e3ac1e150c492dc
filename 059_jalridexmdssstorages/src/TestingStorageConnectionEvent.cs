/*
 * Bus message to test one storage's connection, carrying the storage record, the account
 * credentials, the protocol and separate storage, group and account ids.
 */
using jalridex.mdss.eventbus.common;
using System;

namespace jalridex.mdss.storages;

[Serializable]
public sealed class TestingStorageConnectionEvent : EventBusInternalMessage
{
    public required StorageMessage StorageMessage { get; set; }
    public required AccountMessage AccountMessage { get; set; }
    public required ProtocolType ProtocolType { get; set; }
    public required string StorageId { get; set; }
    public required string GroupId { get; set; }
    public required string AccountId { get; set; }
}
