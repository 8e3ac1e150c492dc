/*
 * Message listing the files to cancel, each entry holding one required file id; the list must be
 * set but may be empty.
 */
using System.Collections.Generic;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations;

public sealed class CancelFileEvent : EventBusInternalMessage
{
    public required IEnumerable<FileCancelInformation> FilesCancelInformation { get; set; }
}

public sealed class FileCancelInformation
{
    public required string FileId { get; set; }
}
