/*
 * Maps a scan's post-action configuration (file tagging, Deep CDR and move/delete remediation)
 * into its DTO form. Each nested part goes through its own helper, and the returned DTO always has
 * all three parts set. A missing tagging or remediation section becomes an empty DTO rather than
 * null. Tag lists are mapped with deferred Select queries, so they are converted only when the DTO
 * is enumerated.
 */
using System.ComponentModel.DataAnnotations;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal static class PostActionsScanConfigToPostActionsScanConfigDtoConverter
    {
        public static PostActionsScanConfigDto Convert(PostActionsScanConfig postActionsScanConfig)
        {
            return new PostActionsScanConfigDto
            {
                FileTaggingConfig = ConvertFileTaggingConfig(postActionsScanConfig.FileTaggingConfig),
                DeepCdrConfig = new DeepCdrConfigDto
                {
                    IsDeepCdrPostActionEnabled = postActionsScanConfig.DeepCdrConfig?.IsDeepCdrPostActionEnabled,
                    DeepCdrOriginalFileHandlingType = postActionsScanConfig.DeepCdrConfig?.DeepCdrOriginalFileHandlingType
                },
                MoveDeleteRemediationConfig = ConvertMoveDeleteRemediationConfig(postActionsScanConfig.MoveDeleteRemediationConfig)
            };
        }

        private static FileTaggingConfigDto ConvertFileTaggingConfig(FileTaggingConfig postActionsFileTaggingConfig)
        {
            // A null tagging section gives an empty DTO. Otherwise FileTags must be non-null,
            // because Select throws on a null source.
            if (postActionsFileTaggingConfig is null)
            {
                return new FileTaggingConfigDto();
            }

            return new FileTaggingConfigDto
            {
                IsTaggingPostActionEnabled = postActionsFileTaggingConfig.IsTaggingPostActionEnabled,
                FileTags = postActionsFileTaggingConfig.FileTags.Select(ConvertFileTag)
            };
        }

        private static FileTagDto ConvertFileTag(FileTag fileTag)
        {
            // Null entries inside the tag list become empty DTOs instead of failing. A non-null
            // tag still needs FileTagKey and CustomValues to be set.
            if (fileTag is null)
            {
                return new FileTagDto();
            }

            return new FileTagDto
            {
                FileTagKey = new FileTagKeyDto
                {
                    DefaultName = fileTag.FileTagKey.DefaultName,
                    CustomName = fileTag.FileTagKey.CustomName,
                },
                CustomValues = fileTag.CustomValues.Select(ConvertFileTagValue),
                IsEnabled = fileTag.IsEnabled,
                FileTagType = fileTag.FileTagType
            };
        }

        private static FileTagValueDto ConvertFileTagValue(FileTagValue fileTagValue)
        {
            if (fileTagValue is null)
            {
                return new FileTagValueDto();
            }

            return new FileTagValueDto
            {
                DefaultName = fileTagValue.DefaultName,
                CustomName = fileTagValue.CustomName
            };
        }

        private static MoveDeleteRemediationConfigDto ConvertMoveDeleteRemediationConfig(MoveDeleteRemediationConfig postActionsMoveDeleteConfig)
        {
            // A null section gives an empty DTO. Otherwise all three remediation configs and
            // ConfigurableBlockingStrategy must be non-null, because each is dereferenced below.
            if (postActionsMoveDeleteConfig is null)
            {
                return new MoveDeleteRemediationConfigDto();
            }

            return new MoveDeleteRemediationConfigDto
            {
                BlockedFileRemediationConfigurationStatus = IsConfigurationEnabled(postActionsMoveDeleteConfig.BlockedFileRemediationConfig),
                SanitizedFileRemediationConfigurationStatus = IsConfigurationEnabled(postActionsMoveDeleteConfig.SanitizedFileRemediationConfig),
                AllowedFileRemediationConfigurationStatus = IsConfigurationEnabled(postActionsMoveDeleteConfig.AllowedFileRemediationConfig),
                ShouldTreatFilesWithVulnerabilitiesAsBlocked = postActionsMoveDeleteConfig.ConfigurableBlockingStrategy.ShouldTreatFilesWithVulnerabilitiesAsBlocked,
                ShouldTreatFilesWithSensitiveDataAsBlocked = postActionsMoveDeleteConfig.ConfigurableBlockingStrategy.ShouldTreatFilesWithSensitiveDataAsBlocked,
                BlockingStrategy = postActionsMoveDeleteConfig.BlockingStrategy,
                BlockedFileHandlingType = postActionsMoveDeleteConfig.BlockedFileRemediationConfig.BlockedFileHandlingType,
                BlockedFileStorageConfig = MoveRemediationStorageConfigDto.AssignMoveRemediationStorageConfigDto(postActionsMoveDeleteConfig.BlockedFileRemediationConfig),
                SanitizedFileStorageConfig = MoveRemediationStorageConfigDto.AssignMoveRemediationStorageConfigDto(postActionsMoveDeleteConfig.SanitizedFileRemediationConfig),
                AllowedFileStorageConfig = MoveRemediationStorageConfigDto.AssignMoveRemediationStorageConfigDto(postActionsMoveDeleteConfig.AllowedFileRemediationConfig)
            };
        }

        private static ConfigurationStatus IsConfigurationEnabled(RemediationConfig remediationConfig)
        {
            // Reduces the flag to the two-value enum: false gives Disabled and true gives Enabled.
            // A null config throws.
            if (!remediationConfig.IsEnabled)
            {
                return ConfigurationStatus.Disabled;
            }
            return ConfigurationStatus.Enabled;
        }
    }
}
