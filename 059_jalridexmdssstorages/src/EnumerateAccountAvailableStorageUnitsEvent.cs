/*
 * Bus request to list the storage units an account can reach, given its protocol and its
 * credentials string, both required.
 */
using jalridex.mdss.eventbus.common;
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class EnumerateAccountAvailableStorageUnitsEvent : EventBusInternalMessage
{
    public required ProtocolType ProtocolType { get; set; }
    public required string Credentials { get; set; }
}
