/*
 * Builds a new file tagging config from a request. Each sent tag is merged with the current tag of
 * the same type, and the whole result is checked before it is returned; a failed check throws
 * UpdateFileTaggingException with its result type and message key.
 */
using System.Collections.Generic;
using System.Linq;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Replaces the tag list with the one sent, keeping each tag type's default names. Enabled
    /// tagging needs at least one enabled tag, and no two tags may share a key.
    /// </summary>
    internal sealed class FileTaggingConfigUpdater : IFileTaggingConfigUpdater
    {
        public FileTaggingConfig UpdateFileTaggingConfig(FileTaggingConfig fileTaggingConfig, FileTaggingConfigDto fileTaggingConfigParams)
        {
            // A null stored config falls back to the default config, which then supplies names for
            // the merge. The stored config is never modified; a new one is returned.
            var current = fileTaggingConfig ?? FileTaggingConfig.CreateDefault();
            // Tags not sent are dropped from the result. A null FileTags list gives an empty list,
            // which fails the enabled-tag check whenever tagging stays enabled.
            var fileTags = (fileTaggingConfigParams.FileTags ?? Enumerable.Empty<FileTagDto>()).Select(tag =>
            {
                // For each field the precedence differs. DefaultName prefers the existing tag,
                // while CustomName and IsEnabled prefer the request. Example: an existing tag with
                // default "A" and custom "X", sent with no key and no IsEnabled, keeps "A", "X"
                // and the existing flag; a new type is enabled by default. A sent CustomValues
                // list replaces the old values entirely. Otherwise the existing values are kept,
                // or an empty list is used.
                var existing = current.GetFileTag(tag.FileTagType);
                return new FileTag
                {
                    FileTagType = tag.FileTagType,
                    FileTagKey = new FileTagKey
                    {
                        DefaultName = existing?.FileTagKey.DefaultName ?? tag.FileTagKey?.DefaultName,
                        CustomName = tag.FileTagKey?.CustomName ?? existing?.FileTagKey.CustomName
                    },
                    IsEnabled = tag.IsEnabled ?? existing?.IsEnabled ?? true,
                    CustomValues = tag.CustomValues?.Select(value => new FileTagValue { DefaultName = value.DefaultName, CustomName = value.CustomName }).ToList()
                                   ?? existing?.CustomValues ?? new List<FileTagValue>()
                };
            }).ToList();
            // An omitted flag keeps the current setting.
            var isTaggingEnabled = fileTaggingConfigParams.IsTaggingPostActionEnabled ?? current.IsTaggingPostActionEnabled;

            if (isTaggingEnabled && !fileTags.Any(tag => tag.IsEnabled))
            {
                throw new UpdateFileTaggingException
                {
                    FileTaggingResult = UpdateScanConfigDto.FileTaggingResultType.FailedAtLeastOneTagShouldBeEnabled,
                    MessageKey = UiLocalizationKey.PostActions.UpdateFileTaggingFailedAtLeastOneTagShouldBeEnabled,
                    Message = "Unable to update file tagging. At least one tag should be enabled"
                };
            }

            // Keys are compared on CustomName exactly, including null. Two tags that both end up
            // with no custom name count as duplicates.
            if (fileTags.GroupBy(tag => tag.FileTagKey.CustomName).Any(group => group.Count() > 1))
            {
                throw new UpdateFileTaggingException
                {
                    FileTaggingResult = UpdateScanConfigDto.FileTaggingResultType.FailedDuplicateKeys,
                    MessageKey = UiLocalizationKey.PostActions.UpdateFileTaggingFailedDuplicateKeys,
                    Message = "Unable to update file tagging. Tag keys must be unique"
                };
            }

            return new FileTaggingConfig { IsTaggingPostActionEnabled = isTaggingEnabled, FileTags = fileTags };
        }
    }
}
