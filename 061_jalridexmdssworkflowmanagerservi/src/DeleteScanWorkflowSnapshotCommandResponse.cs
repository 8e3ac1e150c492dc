/*
 * Response for snapshot deletion, with only the base handler response fields.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class DeleteScanWorkflowSnapshotCommandResponse : HandlerResponse;
