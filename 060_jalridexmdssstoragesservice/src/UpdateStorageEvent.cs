/*
 * Event-bus request to update a storage by id with new information; it derives from the
 * log-message base rather than the plain internal message.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class UpdateStorageEvent : EventBusInternalLogMessage
{
    public required string StorageId { get; set; }

    public required StorageInformation StorageInformation { get; set; }
}
