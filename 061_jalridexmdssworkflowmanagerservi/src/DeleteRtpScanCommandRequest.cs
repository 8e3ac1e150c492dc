/*
 * Delete request that adds optional RTP handling options, whose ForceDelete flag chooses between
 * deleting and cleaning.
 */
using jalridex.mdcs.logging.client;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service
{
    internal sealed class DeleteRtpScanCommandRequest : DeleteScanCommandRequest
    {
        public DeleteHandling? RtpDeleteHandling { get; set; }
    }
}
