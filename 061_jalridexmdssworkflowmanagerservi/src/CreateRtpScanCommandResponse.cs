/*
 * Result of creating a real-time scan; ScanId is set only on success, alongside the inherited
 * result, message and key.
 */
using jalridex.mdcs.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Response")]
    [Serializable]
    internal sealed class CreateRtpScanCommandResponse
     : HandlerResponse
    {
        internal string? ScanId { get; init; }
    }
}
