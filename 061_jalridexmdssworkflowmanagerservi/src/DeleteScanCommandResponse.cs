/*
 * Delete result that adds the request's storage, set only when the delete succeeds.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class DeleteScanCommandResponse : HandlerResponse
{
    internal StorageDto? Storage { get; init; }
}
