/*
 * Gives each scheduled cleanup job kind its own handler interface, so each can be injected
 * separately.
 */
namespace jalridex.mdss.workflowmanager.service;

internal interface IScanCleanupJobHandler : IScheduledJobHandler;
internal interface IObjectIdentityCleanupJobHandler : IScheduledJobHandler;
internal interface IFilePartitionCleanupJobHandler : IScheduledJobHandler;
