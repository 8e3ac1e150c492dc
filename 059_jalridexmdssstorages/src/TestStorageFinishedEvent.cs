/*
 * Bus message reporting that a storage test ended, giving the storage id and its resulting status,
 * both required.
 */
using jalridex.mdss.eventbus.common;
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class TestStorageFinishedEvent : EventBusInternalMessage
{
    public required string StorageId { get; set; }
    public required StorageStatus StorageStatus { get; set; }
}
