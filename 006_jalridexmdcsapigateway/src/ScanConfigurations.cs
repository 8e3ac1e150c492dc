/*
 * Request and response shapes for paging storages and for changing a scan configuration. The
 * settings cover which core pool is used, how newly found files are handled, and which post
 * actions apply: file tagging, Deep CDR, and move or delete remediation. Most members are
 * nullable, so a request can leave parts out. Only one method holds logic: it turns a stored
 * remediation config into a move-target DTO and fills gaps with empty strings and false.
 */
using Microsoft.AspNetCore.SignalR;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public sealed class PaginatorParams 
{
    [DataMember]
    public string? StorageId { get; set; }
    [DataMember]
    public SortDirectionFilter SortDirectionFilter { get; set; }
    /// <summary>
    /// StartIndex and Count are plain ints that default to 0 when absent, and no range check is
    /// declared on them here.
    /// </summary>
    [DataMember]
    public int StartIndex { get; set; }
    [DataMember]
    public int Count { get; set; }
}

[DataContract]
public sealed class UpdateScanConfigParameters
{
    /// <summary>
    /// Each section is nullable, so a request body may carry any subset of the core pool, new-files
    /// and post-actions settings.
    /// </summary>
    [DataMember]
    public string? CorePoolId { get; set; }
    [DataMember]
    public NewFilesScanConfigDto? NewFilesScanConfig { get; set; }
    [DataMember]
    public PostActionsScanConfigDto? PostActionsScanConfig { get; set; }
}

[DataContract]
public sealed class NewFilesScanConfigDto
{
    [DataMember]
    public bool? IsEnabled { get; set; }
    [DataMember]
    public NewFilesHandlingTypeDto? HandlingType { get; set; }
}

[DataContract]
public sealed class PostActionsScanConfigDto
{
    [DataMember]
    public FileTaggingConfigDto? FileTaggingConfig { get; set; }
    [DataMember]
    public DeepCdrConfigDto? DeepCdrConfig { get; set; }
    [DataMember]
    public MoveDeleteRemediationConfigDto? MoveDeleteRemediationConfig { get; set; }
}

[DataContract]
public sealed class FileTaggingConfigDto
{
    [DataMember]
    public bool? IsTaggingPostActionEnabled { get; set; }
    [DataMember]
    public IEnumerable<FileTagDto>? FileTags { get; set; }
}

[DataContract]
public sealed class FileTagDto
{
    [DataMember]
    public FileTagKeyDto? FileTagKey { get; set; }
    [DataMember]
    public IEnumerable<FileTagValueDto>? CustomValues { get; set; }
    [DataMember]
    public bool? IsEnabled { get; set; }
    /// <summary>
    /// FileTagType is not nullable, so an omitted value deserializes to the enum's zero value.
    /// </summary>
    [DataMember]
    public FileTagType FileTagType { get; set; }
}

[DataContract]
public sealed class FileTagKeyDto
{
    [DataMember]
    public string? DefaultName { get; set; }
    /// <summary>
    /// MaxLength accepts null and strings of up to 128 characters, so a 129-character name fails
    /// with the given message.
    /// </summary>
    [DataMember, MaxLength(128, ErrorMessage = "Maximum length should be 128 characters"), TagKeyOrValue]
    public string? CustomName { get; set; }
}

[DataContract]
public sealed class FileTagValueDto
{
    [DataMember]
    public string? DefaultName { get; set; }
    /// <summary>
    /// Values get a looser limit than keys: 256 characters here against 128 for
    /// FileTagKeyDto.CustomName.
    /// </summary>
    [DataMember, MaxLength(256, ErrorMessage = "Maximum length should be 256 characters"), TagKeyOrValue]
    public string? CustomName { get; set; }
}

[DataContract]
public sealed class DeepCdrConfigDto
{
    [DataMember]
    public bool? IsDeepCdrPostActionEnabled { get; set; }

    [DataMember]
    public DeepCdrOriginalFileHandlingType? DeepCdrOriginalFileHandlingType { get; set; }
}

[DataContract]
public sealed class MoveDeleteRemediationConfigDto
{
    /// <summary>
    /// Unlike the rest of this class, the three status fields are not nullable, so they always hold
    /// a value, which is the enum's zero value when omitted.
    /// </summary>
    [DataMember]
    public ConfigurationStatus BlockedFileRemediationConfigurationStatus { get; set; }
    [DataMember]
    public ConfigurationStatus SanitizedFileRemediationConfigurationStatus { get; set; }
    [DataMember]
    public ConfigurationStatus AllowedFileRemediationConfigurationStatus { get; set; }
    [DataMember]
    public bool? ShouldTreatFilesWithSensitiveDataAsBlocked { get; set; }
    [DataMember]
    public bool? ShouldTreatFilesWithVulnerabilitiesAsBlocked { get; set; }
    [DataMember]
    public MoveDeleteRemediationHandlingType? BlockedFileHandlingType { get; set; }
    [DataMember]
    public MoveRemediationStorageConfigDto? BlockedFileStorageConfig { get; set; }
    [DataMember]
    public MoveRemediationStorageConfigDto? SanitizedFileStorageConfig { get; set; }
    [DataMember]
    public MoveRemediationStorageConfigDto? AllowedFileStorageConfig { get; set; }
    [DataMember]
    public FileBlockingStrategy? BlockingStrategy { get; set; }
}

[DataContract]
public sealed class MoveRemediationStorageConfigDto
{
    [DataMember]
    public string? StorageId { get; set; }

    [DataMember]
    public string? UserId { get; set; }

    [DataMember]
    public string? LocationId { get; set; }

    [DataMember]
    public bool KeepFolderStructure { get; set; }

    /// <summary>
    /// Copies the move target out of a stored remediation config. If MoveRemediationStorageConfig
    /// or any of its strings is null, the result gets empty strings and KeepFolderStructure false,
    /// so the returned fields are never null. For example, a config with no move target yields
    /// StorageId "", UserId "", LocationId "" and KeepFolderStructure false. A null
    /// remediationConfig throws NullReferenceException.
    /// </summary>
    internal static MoveRemediationStorageConfigDto AssignMoveRemediationStorageConfigDto(RemediationConfig remediationConfig)
    {
        return new MoveRemediationStorageConfigDto
        {
            StorageId = remediationConfig.MoveRemediationStorageConfig?.StorageId ?? string.Empty,
            UserId = remediationConfig.MoveRemediationStorageConfig?.UserId ?? string.Empty,
            LocationId = remediationConfig.MoveRemediationStorageConfig?.LocationId ?? string.Empty,
            KeepFolderStructure = remediationConfig.MoveRemediationStorageConfig?.KeepFolderStructure ?? false
        };
    }
}
