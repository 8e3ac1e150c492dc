/*
 * Bus message to test several storages at once using one account's credentials, both required.
 */
using jalridex.mdss.eventbus.common;
using System;
using System.Collections.Generic;

namespace jalridex.mdss.storages;

[Serializable]
public sealed class TestStoragesSpecificEvent : EventBusInternalMessage
{
    public required IEnumerable<StorageMessage> StoragesMessage { get; set; }
    public required AccountMessage AccountMessage { get; set; }
}
