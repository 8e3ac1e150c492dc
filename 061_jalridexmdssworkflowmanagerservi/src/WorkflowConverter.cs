/*
 * Maps workflows between the request DTOs, the Workflow entity, the WorkflowCacheDto kept in cache
 * and the outward WorkflowDto, and builds the small WorkflowLogDto used for logging. New workflows
 * get fresh version-7 GUIDs and fixed defaults. Updates are merged field by field onto the cached
 * copy, with private helpers for fail-over, file definition, filters and remediations. Import
 * conversion also re-processes move or copy remediation configurations with an AES factory and
 * drops any that cannot be rebuilt. Several methods read nested objects such as Filters and
 * Remediations without null checks, so callers must supply them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace jalridex.mdss.workflowmanager.service;

internal static class WorkflowConverter
{
    public static Workflow Convert(this AddWorkflowDto workflowDto)
    {
        // The same id goes on the workflow and on Filters.WorkflowId, which links the two.
        // Version-7 GUIDs are ordered by creation time.
        var id = Guid.CreateVersion7().ToString();
        // Type is always Basic, and the file definition is fixed to MatchingConfiguration with
        // both blocking flags on, whatever the request holds. Rules is copied into a new list, so
        // later edits to the request do not reach the entity. workflowDto.Filters must be
        // non-null.
        var workflow = new Workflow
        {
            Id = id,
            ScanPoolId = workflowDto.ScanPoolId,
            ScanProcessFlow = workflowDto.ScanProcessFlow,
            IsIdentityScanningEnabled = workflowDto.IsIdentityScanningEnabled,
            Rules = workflowDto.Rules != null
                ? new List<string>(workflowDto.Rules)
                : null,
            Type = WorkflowType.Basic,
            Name = workflowDto.Name,
            UserAgent = workflowDto.UserAgent,
            FailOverScanPoolId = workflowDto.FailOverScanPoolId,
            Filters = new Filters
            {
                Id = Guid.CreateVersion7().ToString(),
                WorkflowId = id,
                MaximumDateTime = workflowDto.Filters.MaximumDateTime,
                MinimumDateTime = workflowDto.Filters.MinimumDateTime,
                MinimumSize = workflowDto.Filters.MinimumSize,
                MaximumSize = workflowDto.Filters.MaximumSize
            },
            FileDefinition = new FileDefinition
            {
                BlockingStrategy = FileBlockingStrategy.MatchingConfiguration,
                ConfigurableBlockingStrategy = new ConfigurableBlockingStrategy
                {
                    ShouldTreatFilesWithSensitiveDataAsBlocked = true,
                    ShouldTreatFilesWithVulnerabilitiesAsBlocked = true
                }
            }
        };

        return workflow;
    }

    /// <summary>
    /// Merges an update request onto the cached workflow: every field the request leaves out keeps
    /// its cached value.
    /// </summary>
    public static Workflow Convert(this UpdateWorkflowDto updateWorkflowDto, WorkflowCacheDto workflow)
    {
        // Id, Type and Remediations always come from the cached workflow. ScanIntervalDays is the
        // one field read only from the request, so leaving it out yields null rather than the
        // cached value. For example, a request with only Name "A" keeps the cached pool, rules and
        // filters but clears the scan interval.
        return new Workflow
        {
            Id = workflow.Id,
            Name = updateWorkflowDto.Name ?? workflow.Name,
            Type = workflow.Type,
            ScanProcessFlow = updateWorkflowDto.ScanProcessFlow ?? (ScanProcessFlow)workflow.ScanProcessFlow,
            IsIdentityScanningEnabled = updateWorkflowDto.IsIdentityScanningEnabled ?? workflow.IsIdentityScanningEnabled,
            ScanIntervalDays = (short?)updateWorkflowDto.ScanIntervalDays,
            Rules = updateWorkflowDto.Rules?.ToList() ?? workflow.Rules,
            UserAgent = updateWorkflowDto.UserAgent ?? workflow.UserAgent,
            ScanPoolId = updateWorkflowDto.ScanPoolId ?? workflow.ScanPoolId,
            FailOverScanPoolId = GetUpdatedFailOverScanPoolId(updateWorkflowDto, workflow),
            FileDefinition = GetUpdateFileDefinition(updateWorkflowDto, workflow),
            Filters = GetUpdatedFilters(updateWorkflowDto, workflow),
            Remediations = ConvertRemediations(workflow.Remediations, workflow.Id),
        };
    }

    private static string GetUpdatedFailOverScanPoolId(
        UpdateWorkflowDto updateWorkflowDto,
        WorkflowCacheDto workflow)
    {
        // FailOverDisabled set to true clears the fail-over pool even when the request also names
        // one. Otherwise the request's pool wins and the cached pool is the fallback. Example:
        // with cached "p1", a request FailOverScanPoolId of "p2" gives "p2"; adding
        // FailOverDisabled true gives null.
        return updateWorkflowDto.FailOverDisabled == true
            ? null
            : updateWorkflowDto.FailOverScanPoolId ?? workflow.FailOverScanPoolId;
    }

    private static Remediation[] ConvertRemediations(
        ICollection<RemediationDto> remediations,
        string workflowId)
    {
        // Every converted remediation is stamped with the given workflowId. A null collection
        // becomes an empty array, so the result is never null.
        return remediations?.Select(r => new Remediation
        {
            Id = r.Id,
            WorkflowId = workflowId,
            IsEnabled = r.IsEnabled,
            Configuration = r.Configuration,
            Type = r.Type,
            HandlingType = r.HandlingType
        }).ToArray() ?? Array.Empty<Remediation>();
    }

    private static FileDefinition GetUpdateFileDefinition(UpdateWorkflowDto updateWorkflowDto,
        WorkflowCacheDto workflow)
    {
        // When the request has a FileDefinition, its values are used, and the cached
        // FileDefinition is read only as the fallback. In that case the request's
        // ConfigurableBlockingStrategy must be non-null, because Convert reads it directly.
        var fileDefinition = new FileDefinition
        {
            BlockingStrategy = updateWorkflowDto.FileDefinition?.BlockingStrategy ??
                               workflow.FileDefinition.BlockingStrategy,
            ConfigurableBlockingStrategy =
                updateWorkflowDto.FileDefinition?.ConfigurableBlockingStrategy.Convert() ??
                workflow.FileDefinition.ConfigurableBlockingStrategy.Convert()
        };

        return fileDefinition;
    }

    /// <summary>
    /// The scan pool DTOs are optional and are copied onto the result untouched; null leaves
    /// ScanPool and FailOverScanPool null.
    /// </summary>
    public static WorkflowDto ConvertCacheToDto(this WorkflowCacheDto workflow,
        ScanPoolDto scanPoolDto = null,
        ScanPoolDto failOverScanPoolDto = null)
    {
        // Filters, the configurable blocking strategy, Rules and supported technologies are passed
        // through as the cache already holds them in DTO form. Only FileDefinition is rebuilt, and
        // null Remediations become an empty array.
        var workflowDto = new WorkflowDto
        {
            Id = workflow.Id,
            ScanPoolId = workflow.ScanPoolId,
            Rules = workflow.Rules,
            ScanProcessFlow = workflow.ScanProcessFlow,
            IsIdentityScanningEnabled = workflow.IsIdentityScanningEnabled,
            ScanIntervalDays = workflow.ScanIntervalDays,
            Type = (jalridex.mdss.core.infrastructure.WorkflowTypeDto)workflow.Type,
            Name = workflow.Name,
            UserAgent = workflow.UserAgent,
            ScanPool = scanPoolDto,
            FailOverScanPoolId = workflow.FailOverScanPoolId,
            FailOverScanPool = failOverScanPoolDto,
            Filters = workflow.Filters,
            FileDefinition = workflow.FileDefinition == null
                ? null
                : new FileDefinitionDto
                {
                    BlockingStrategy = workflow.FileDefinition.BlockingStrategy,
                    ConfigurableBlockingStrategy = workflow.FileDefinition.ConfigurableBlockingStrategy,
                },
            WorkflowSupportedTechnologies = workflow.WorkflowSupportedTechnologies,
            Remediations = workflow.Remediations?.ToArray() ?? []
        };

        return workflowDto;
    }

    public static WorkflowDto ConvertToDto(this Workflow workflow,
        ScanPoolDto scanPoolDto = null,
        ScanPoolDto failOverScanPoolDto = null)
    {
        // This reads from the entity, so Filters and Remediations must be present, and a non-null
        // FileDefinition must hold a ConfigurableBlockingStrategy. Supported technologies may be
        // null, which their converter maps to null. Each remediation's WorkflowId is reset to the
        // workflow's Id.
        var workflowDto = new WorkflowDto
        {
            Id = workflow.Id,
            ScanPoolId = workflow.ScanPoolId,
            ScanProcessFlow = (jalridex.mdss.core.infrastructure.ScanProcessFlowDto?)workflow.ScanProcessFlow,
            IsIdentityScanningEnabled = workflow.IsIdentityScanningEnabled,
            ScanIntervalDays = ((short?)workflow.ScanIntervalDays),
            Rules = workflow.Rules,
            Type = (jalridex.mdss.core.infrastructure.WorkflowTypeDto)workflow.Type,
            Name = workflow.Name,
            UserAgent = workflow.UserAgent,
            ScanPool = scanPoolDto,
            FailOverScanPoolId = workflow.FailOverScanPoolId,
            FailOverScanPool = failOverScanPoolDto,
            Filters = workflow.Filters.ConvertToDto(),
            FileDefinition = workflow.FileDefinition == null
                ? null
                : new FileDefinitionDto
                {
                    BlockingStrategy = workflow.FileDefinition.BlockingStrategy,
                    ConfigurableBlockingStrategy = workflow.FileDefinition.ConfigurableBlockingStrategy.ConvertToDto(),
                },
            WorkflowSupportedTechnologies = workflow.WorkflowSupportedTechnologies.ConvertToDto(),
            Remediations = new List<RemediationDto>(
                workflow.Remediations.Select(r => new RemediationDto
                {
                    Id = r.Id,
                    WorkflowId = workflow.Id,
                    IsEnabled = r.IsEnabled,
                    Configuration = r.Configuration,
                    Type = r.Type,
                    HandlingType = r.HandlingType
                })
            ),
        };

        return workflowDto;
    }

    /// <summary>
    /// This is not an extension method. It takes the scan pool DTOs and the AES factory used to
    /// rebuild remediation configurations.
    /// </summary>
    public static WorkflowDto ConvertToDtoForImport(
        ImportWorkflowDto workflow,
        ScanPoolDto scanPoolDto,
        ScanPoolDto failOverScanPoolDto,
        IManagedAesFactory managedAesFactory)
    {
        // A missing ScanProcessFlow falls back to the enum's default value, and a missing
        // IsIdentityScanningEnabled falls back to false. Ids, pools and filters are taken as
        // imported.
        var workflowDto = new WorkflowDto
        {
            Id = workflow.Id,
            ScanPoolId = workflow.ScanPoolId,
            Rules = workflow.Rules,
            ScanProcessFlow = workflow.ScanProcessFlow ?? default,
            IsIdentityScanningEnabled = workflow.IsIdentityScanningEnabled ?? false,
            ScanIntervalDays = workflow.ScanIntervalDays,
            Type = workflow.Type,
            Name = workflow.Name,
            UserAgent = workflow.UserAgent,
            ScanPool = scanPoolDto,
            FailOverScanPoolId = workflow.FailOverScanPoolId,
            FailOverScanPool = failOverScanPoolDto,
            Filters = workflow.Filters,
            FileDefinition = workflow.FileDefinition == null
                ? null
                : new FileDefinitionDto
                {
                    BlockingStrategy = workflow.FileDefinition.BlockingStrategy,
                    ConfigurableBlockingStrategy = workflow.FileDefinition.ConfigurableBlockingStrategy,
                },
            Remediations = ProcessRemediations(workflow.Remediations, managedAesFactory)
        };

        return workflowDto;
    }

    private static List<RemediationDto> ProcessRemediations(
        ICollection<RemediationDto> remediations,
        IManagedAesFactory managedAesFactory)
    {
        // Builds a new list but reuses the incoming remediation objects, so a rewritten
        // Configuration also changes the caller's instance. The collection itself must be
        // non-null.
        var remediationDtos = new List<RemediationDto>();

        foreach (var remediation in remediations)
        {
            // Only move or copy remediations are re-parsed; every other type is added unchanged.
            if (remediation.HandlingType.IsTypeMoveOrCopy())
            {
                var updatedConfiguration = HandleMoveCopyConfigUpdate(remediation.Configuration, managedAesFactory);

                // A blank result drops the remediation from the import. For example, three
                // remediations with one move config that fails to rebuild yield a list of two.
                if (string.IsNullOrWhiteSpace(updatedConfiguration))
                {
                    continue;
                }

                remediation.Configuration = updatedConfiguration;
            }

            remediationDtos.Add(remediation);
        }

        return remediationDtos;
    }

    private static string HandleMoveCopyConfigUpdate(string configuration, IManagedAesFactory managedAesFactory)
    {
        var config = JsonParser<MoveCopyRemediationConfigDto>.Deserialize(configuration ?? string.Empty);
        // A null deserialization result makes the caller skip this remediation.
        if (config == null)
        {
            return null;
        }

        // RemediationConfigHelper rebuilds the storage, folder-structure, user and account
        // settings into a configuration string, using the AES factory.
        var updated = RemediationConfigHelper.ParseConfiguration(
            config.DestinationStorageInformation,
            config.KeepFolderStructure,
            config.UserId,
            config.DestinationAccountInformation,
            managedAesFactory
        );

        // Whitespace-only output is turned into null, so the caller's single blank check covers
        // both failure paths.
        return !string.IsNullOrWhiteSpace(updated) ? updated : null;
    }

    public static WorkflowCacheDto ConvertToCache(this Workflow workflow)
    {
        // Rules is copied with ToList, so the cache entry does not share the entity's list.
        // ScanProcessFlow is cast to the non-nullable DTO enum. Remediations must be non-null
        // because they are enumerated directly.
        return new WorkflowCacheDto
        {
            Id = workflow.Id,
            ScanPoolId = workflow.ScanPoolId,
            ScanProcessFlow = (jalridex.mdss.core.infrastructure.ScanProcessFlowDto)workflow.ScanProcessFlow,
            IsIdentityScanningEnabled = workflow.IsIdentityScanningEnabled,
            ScanIntervalDays = ((short?)workflow.ScanIntervalDays),
            Rules = workflow.Rules?.ToList(),
            WorkflowSupportedTechnologies = workflow.WorkflowSupportedTechnologies.ConvertToDto(),
            Type = workflow.Type,
            Name = workflow.Name,
            UserAgent = workflow.UserAgent,
            FailOverScanPoolId = workflow.FailOverScanPoolId,
            Filters = workflow.Filters.ConvertToDto(),
            FileDefinition = workflow.FileDefinition == null
                ? null
                : new FileDefinitionDto
                {
                    BlockingStrategy = workflow.FileDefinition.BlockingStrategy,
                    ConfigurableBlockingStrategy = workflow.FileDefinition.ConfigurableBlockingStrategy.ConvertToDto(),
                },
            Remediations = new List<RemediationDto>(
                workflow.Remediations.Select(r =>
                {
                    // Each cached remediation takes the workflow's Id as its WorkflowId, whatever
                    // its own value was.
                    return new RemediationDto
                    {
                        Id = r.Id,
                        WorkflowId = workflow.Id,
                        IsEnabled = r.IsEnabled,
                        Configuration = r.Configuration,
                        Type = r.Type,
                        HandlingType = r.HandlingType
                    };
                })
            ),
        };
    }

    /// <summary>
    /// Only Name is set on this log entry.
    /// </summary>
    public static WorkflowLogDto ConvertToLogDto(this AddWorkflowDto workflow)
    {
        return new WorkflowLogDto
        {
            Name = workflow.Name
        };
    }

    /// <summary>
    /// Import and cache log entries carry Id, Name and the FileDefinition DTO as is; the entity
    /// overload below converts its FileDefinition first.
    /// </summary>
    public static WorkflowLogDto ConvertToLogDto(this ImportWorkflowDto workflow)
    {
        return new WorkflowLogDto
        {
            Id = workflow.Id,
            Name = workflow.Name,
            FileDefinition = workflow.FileDefinition,
        };
    }

    public static WorkflowLogDto ConvertToLogDto(this WorkflowCacheDto workflow)
    {
        return new WorkflowLogDto
        {
            Id = workflow.Id,
            Name = workflow.Name,
            FileDefinition = workflow.FileDefinition,
        };
    }

    public static WorkflowLogDto ConvertToLogDto(this Workflow workflow)
    {
        return new WorkflowLogDto
        {
            Id = workflow.Id,
            Name = workflow.Name,
            FileDefinition = ConvertFileDefinitionToDto(workflow.FileDefinition),
        };
    }

    /// <summary>
    /// Null stays null. Otherwise the nested ConfigurableBlockingStrategy must be non-null, and its
    /// two flags are copied into a new DTO.
    /// </summary>
    public static FileDefinitionDto ConvertFileDefinitionToDto(FileDefinition fileDefinition)
    {
        if (fileDefinition == null)
        {
            return null;
        }

        return new FileDefinitionDto
        {
            BlockingStrategy = fileDefinition.BlockingStrategy,
            ConfigurableBlockingStrategy = new ConfigurableBlockingStrategyDto
            {
                ShouldTreatFilesWithSensitiveDataAsBlocked =
                    fileDefinition.ConfigurableBlockingStrategy.ShouldTreatFilesWithSensitiveDataAsBlocked,
                ShouldTreatFilesWithVulnerabilitiesAsBlocked =
                    fileDefinition.ConfigurableBlockingStrategy.ShouldTreatFilesWithVulnerabilitiesAsBlocked,
            }
        };
    }

    public static Filters GetUpdatedFilters(UpdateWorkflowDto updateWorkflowDto, WorkflowCacheDto workflow)
    {
        // Id and WorkflowId always come from the cache, and each bound falls back on its own. For
        // example, a request with only MinimumSize 10 keeps the cached dates and MaximumSize.
        // workflow.Filters must be non-null, but the request's Filters may be absent.
        return new Filters
        {
            Id = workflow.Filters.Id,
            WorkflowId = workflow.Id,
            MaximumDateTime = updateWorkflowDto.Filters?.MaximumDateTime ?? workflow.Filters.MaximumDateTime,
            MinimumDateTime = updateWorkflowDto.Filters?.MinimumDateTime ?? workflow.Filters.MinimumDateTime,
            MinimumSize = updateWorkflowDto.Filters?.MinimumSize ?? workflow.Filters.MinimumSize,
            MaximumSize = updateWorkflowDto.Filters?.MaximumSize ?? workflow.Filters.MaximumSize
        };
    }

    /// <summary>
    /// This has no per-field fallback, unlike GetUpdateFileDefinition. A request FileDefinition
    /// replaces the blocking strategy and both flags together, and only a missing one copies the
    /// cached values into a new entity.
    /// </summary>
    public static FileDefinition GetUpdatedFileDefinition(UpdateWorkflowDto updateWorkflowDto,
        WorkflowCacheDto workflow)
    {
        var fileDefinitionDto = workflow.FileDefinition;
        var updateFileDefinition = updateWorkflowDto.FileDefinition;

        if (updateFileDefinition == null)
        {
            return new FileDefinition
            {
                BlockingStrategy = fileDefinitionDto.BlockingStrategy,
                ConfigurableBlockingStrategy = new ConfigurableBlockingStrategy
                {
                    ShouldTreatFilesWithSensitiveDataAsBlocked =
                        fileDefinitionDto.ConfigurableBlockingStrategy.ShouldTreatFilesWithSensitiveDataAsBlocked,
                    ShouldTreatFilesWithVulnerabilitiesAsBlocked =
                        fileDefinitionDto.ConfigurableBlockingStrategy.ShouldTreatFilesWithVulnerabilitiesAsBlocked,
                }
            };
        }

        // The request's ConfigurableBlockingStrategy must be non-null here. Its flags are copied
        // rather than the object being reused.
        var convertedConfigurableBlockingStrategy = updateFileDefinition.ConfigurableBlockingStrategy;

        return new FileDefinition
        {
            BlockingStrategy = updateFileDefinition.BlockingStrategy,
            ConfigurableBlockingStrategy =
                new ConfigurableBlockingStrategy
                {
                    ShouldTreatFilesWithSensitiveDataAsBlocked =
                        convertedConfigurableBlockingStrategy.ShouldTreatFilesWithSensitiveDataAsBlocked,
                    ShouldTreatFilesWithVulnerabilitiesAsBlocked =
                        convertedConfigurableBlockingStrategy.ShouldTreatFilesWithVulnerabilitiesAsBlocked,
                }
        };
    }
}
