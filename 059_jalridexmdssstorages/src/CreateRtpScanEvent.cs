/*
 * Log-carrying bus message naming the storage and workflow that an RTP scan is created for.
 */
using jalridex.mdss.eventbus.common;
using System;

namespace jalridex.mdss.storages;

[Serializable]
public sealed class CreateRtpScanEvent : EventBusInternalLogMessage
{
    public required string StorageId { get; set; }
    public required string WorkflowId { get; set; }
}
