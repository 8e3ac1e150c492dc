/*
 * Names the calling service and three cleanup jobs as fixed strings; renaming one changes that
 * identifier everywhere these constants are used.
 */
namespace jalridex.mdss.workflowmanager.service
{
    internal static class WorkflowManagerJobDefinitions
    {
        public const string CallerServiceName = "WorkflowManager";
        public const string ScanCleanupJobName = "ScanCleanup";
        public const string ObjectIdentityCleanupJobName = "ObjectIdentityCleanup";
        public const string FilePartitionCleanupJobName = "FilePartitionCleanup";
    }
}
