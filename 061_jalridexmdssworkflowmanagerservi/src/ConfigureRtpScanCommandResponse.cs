/*
 * Result of an RTP configuration; ScanId is set only on success.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class ConfigureRtpScanCommandResponse : HandlerResponse
{
    internal string? ScanId { get; init; }
}
