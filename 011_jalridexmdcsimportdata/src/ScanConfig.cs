/*
 * Data contracts for a storage scan configuration, arranged as a tree. The root holds new-file
 * scanning, a schedule list, post-scan actions and a core pool id. The post-actions branch holds
 * file tagging, sanitization and move/delete remediation for blocked, sanitized and allowed files.
 * The constructors fill every nested object and the schedule list, so code that builds a config
 * with new can walk the tree without null checks. A serializer that bypasses constructors does not
 * get these defaults.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data;

[DataContract]
public sealed class ScanConfigLegacy217 
{
    public ScanConfigLegacy217()
    {
        NewFilesScanConfig = new NewFilesScanConfigLegacy217();
        PostActionsScanConfig = new PostActionsScanConfigLegacy217();
        ScanSchedules = new List<ScanSchedule>();
    }

    /// <summary>
    /// Marked nullable even though the constructor sets it, so a caller or deserializer may still
    /// replace it with null; check it before use.
    /// </summary>
    [DataMember] public NewFilesScanConfigLegacy217? NewFilesScanConfig { get; set; }
    [DataMember] public IList<ScanSchedule> ScanSchedules { get; set; }
    [DataMember] public PostActionsScanConfigLegacy217 PostActionsScanConfig { get; set; }
    [DataMember] public string? CorePoolId { get; set; }
}

[DataContract]
public sealed class NewFilesScanConfigLegacy217
{
    [DataMember] public bool IsEnabled { get; set; } = false;
    [DataMember] public DateTime StartDate { get; set; }
}

[DataContract]
public sealed class PostActionsScanConfigLegacy217
{
    public PostActionsScanConfigLegacy217()
    {
        FileTaggingConfig = new FileTaggingConfig();
        DeepCdrConfig = new DeepCdrConfig();
        MoveDeleteRemediationConfig = new MoveDeleteRemediationConfigLegacy217();
    }

    [DataMember] public FileTaggingConfig FileTaggingConfig { get; set; }
    [DataMember] public DeepCdrConfig DeepCdrConfig { get; set; }
    [DataMember] public MoveDeleteRemediationConfigLegacy217 MoveDeleteRemediationConfig { get; set; }
}


[DataContract]
public sealed class MoveDeleteRemediationConfigLegacy217
{
    public MoveDeleteRemediationConfigLegacy217()
    {
        AllowedFileRemediationConfig = new AllowedFileRemediationConfigLegacy217();
        SanitizedFileRemediationConfig = new SanitizedFileRemediationConfigLegacy217();
        BlockedFileRemediationConfig = new BlockedFileRemediationConfigLegacy217();
        ConfigurableBlockingStrategy = new ConfigurableBlockingStrategyLegacy217();
    }

    [DataMember] public BlockedFileRemediationConfigLegacy217 BlockedFileRemediationConfig { get; set; }
    [DataMember] public SanitizedFileRemediationConfigLegacy217 SanitizedFileRemediationConfig { get; set; }
    [DataMember] public AllowedFileRemediationConfigLegacy217 AllowedFileRemediationConfig { get; set; }
    /// <summary>
    /// Init-only, unlike its sibling properties: the whole strategy object can be replaced only
    /// during initialization, but its two flags stay settable.
    /// </summary>
    [DataMember] public ConfigurableBlockingStrategyLegacy217 ConfigurableBlockingStrategy { get; init; }
    /// <summary>
    /// The constructor does not set this, so it holds its type's default until assigned.
    /// </summary>
    [DataMember] public FileBlockingStrategy BlockingStrategy { get; set; }
}

/// <summary>
/// Non-sealed base shared by the three remediation configs. It holds an enabled flag, false by
/// default, and an optional target location for moved files. Only the blocked-file variant adds a
/// handling type.
/// </summary>
[DataContract]
public class RemediationConfigLegacy217
{
    [DataMember] public bool IsEnabled { get; set; } = false;
    [DataMember] public MoveRemediationStorageConfigLegacy217? MoveRemediationStorageConfig { get; set; }
}

[DataContract]
public sealed class MoveRemediationStorageConfigLegacy217
{
    [DataMember] public string? StorageId { get; set; }
    [DataMember] public string? UserId { get; set; }
    [DataMember] public string? LocationId { get; set; }
}

[DataContract]
public sealed class BlockedFileRemediationConfigLegacy217 : RemediationConfigLegacy217
{
    [DataMember] public MoveDeleteRemediationHandlingType BlockedFileHandlingType { get; set; }
}

[DataContract]
public sealed class AllowedFileRemediationConfigLegacy217 : RemediationConfigLegacy217
{
}

[DataContract]
public sealed class SanitizedFileRemediationConfigLegacy217  : RemediationConfigLegacy217
{
}


[DataContract]
public sealed class ConfigurableBlockingStrategyLegacy217
{
    [DataMember] public bool ShouldTreatFilesWithSensitiveDataAsBlocked { get; set; }
    [DataMember] public bool ShouldTreatFilesWithVulnerabilitiesAsBlocked { get; set; }
}
