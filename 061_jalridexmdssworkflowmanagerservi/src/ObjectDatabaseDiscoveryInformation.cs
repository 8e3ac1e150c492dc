/*
 * Bundles the discovery mode, storage protocol type, an integer object discovery type and a list
 * of passwords into an init-only, serializable settings object.
 */
using System;
using System.Collections.Generic;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
public sealed class ObjectDatabaseDiscoveryInformation
{
    public DiscoveryMode DiscoveryMode { get; init; }
    public StorageProtocolType StorageProtocolType { get; init; }
    public int ObjectDiscoveryType { get; init; }
    public IEnumerable<string> Passwords { get; init; }
}
