/*
 * Defines the cache key names and name fragments shared across the caching code. Values built on
 * InstanceName carry the "MDSS-Cache-" prefix. The plain words further down carry no prefix and
 * are used as they stand. Values that end in a period or hyphen are prefixes, so any text appended
 * to them follows that separator.
 */
namespace jalridex.mdss.caching;

public static class CacheConstants
{
    /// <summary>
    /// Private, so callers see only the finished keys built from it, never the prefix itself.
    /// </summary>
    private const string InstanceName = "MDSS-Cache-";
    
    internal const string CommonLogAggregatorKey = InstanceName + "Common-Log-Aggregator.";
    public const string DiscoveryInProgressKey = InstanceName + "Discovery-InProgress";
    public const string DiscoveryStatusKey = InstanceName + "Discovery-Status";
    
    /// <summary>
    /// From here on, values without InstanceName are bare names, so two users of the same word
    /// share one key unless they add their own prefix.
    /// </summary>
    public const string Workflow = "Workflow";
    public const string Storage = "Storage";
    public const string ScanWorkflowSnapshots = "ScanWorkflowSnapshots";
    public const string ScanPool = "ScanPool";
    public const string ScanInstance = "ScanInstance";
    public const string LicenseValidationKey = InstanceName + "License-Validation-Status";
    public const string ExternalLoggerKey = InstanceName + "External-Loggers.";
    public const string ScanInstanceUnavailable = InstanceName + "Scan-Instance-Unavailable.";
    public const string InstanceKey = InstanceName + "Job-Dispatcher-Instance";
    public const string ObjectContentKey = "Object-Content";
    public const string ScanContentKey = "Scan-Content";
    public const string ScanInstanceInfo = "ScanInstanceInfo-";
    public const string ScanInstanceHealthStatus = "ScanInstanceHealthStatus";
    
    public const string GroupCacheObjectList = "Group-Cache-Object-List";
    public const string AccountCacheObjectList = "Account-Cache-Object-List";
    public const string WorkflowRules = "WorkflowRules";
    /// <summary>
    /// nameof gives the literal text "Account".
    /// </summary>
    public const string Account = nameof(Account);
    public const string Remediation = "Remediation";
    public const string JobDispacherListening = "JobDispatcherListening";
    public const string DeploymentId = "DeploymentId";
}
