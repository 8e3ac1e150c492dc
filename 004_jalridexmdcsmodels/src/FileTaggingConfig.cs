/*
 * Holds the file-tagging post-action settings: an on/off switch and a list of tags. Each tag has a
 * key with default and custom names, an enabled flag, custom values and a tag type. CreateDefault
 * builds a config with tagging switched off and three tags: result, file id and analysis
 * timestamp. GetFileTag finds a tag by its type. FileTagValue sends both equality and hashing to
 * one shared comparer, so hashed collections treat equal values alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalridex.mdcs.models
{
    public sealed class FileTaggingConfig
    {
        public bool IsTaggingPostActionEnabled { get; set; }

        /// <summary>
        /// Tagging starts switched off, yet all three default tags are enabled. Turning on
        /// IsTaggingPostActionEnabled alone therefore activates every tag.
        /// </summary>
        public static FileTaggingConfig CreateDefault()
        {
            return new FileTaggingConfig
            {
                IsTaggingPostActionEnabled = false,
                FileTags = InitDefaultFileTags()
            };
        }

        /// <summary>
        /// Builds a new list on each call, so no two default configs share tag instances. In each
        /// tag the default and custom names start out identical.
        /// </summary>
        private static IEnumerable<FileTag> InitDefaultFileTags()
        {
            return new List<FileTag>
            {
                new()
                {
                    FileTagKey = new FileTagKey
                    {
                        DefaultName = "MetaDefenderResult", CustomName = "MetaDefenderResult"
                    },
                    IsEnabled = true,
                    CustomValues = InitDefaultFileTagValues(),
                    FileTagType = FileTagType.MetaDefenderResult
                },
                new()
                {
                    FileTagKey = new FileTagKey
                    {
                        DefaultName = "MetaDefenderFileId", CustomName = "MetaDefenderFileId"
                    },
                    IsEnabled = true,
                    CustomValues = new List<FileTagValue>(),
                    FileTagType = FileTagType.MetaDefenderFileId
                },
                new()
                {
                    FileTagKey = new FileTagKey
                    {
                        DefaultName = "MetaDefenderAnalysisTimestamp",
                        CustomName = "MetaDefenderAnalysisTimestamp"
                    },
                    IsEnabled = true,
                    CustomValues = new List<FileTagValue>(),
                    FileTagType = FileTagType.MetaDefenderAnalysisTimestamp
                }
            };
        }

        /// <summary>
        /// These seven verdict labels are used only by the MetaDefenderResult tag. The file id and
        /// timestamp tags get empty value lists.
        /// </summary>
        private static IEnumerable<FileTagValue> InitDefaultFileTagValues()
        {
            return new List<FileTagValue>
            {
                new()
                {
                    DefaultName = "No Threat Detected",
                    CustomName = "No Threat Detected"
                },
                new()
                {
                    DefaultName = "Infected",
                    CustomName = "Infected"
                },
                new()
                {
                    DefaultName = "Suspicious",
                    CustomName = "Suspicious"
                },
                new()
                {
                    DefaultName = "Allowlisted",
                    CustomName = "Allowlisted"
                },
                new()
                {
                    DefaultName = "Blocklisted",
                    CustomName = "Blocklisted"
                },
                new()
                {
                    DefaultName = "Potentially Vulnerable File",
                    CustomName = "Potentially Vulnerable File"
                },
                new()
                {
                    DefaultName = "Sensitive Data Found",
                    CustomName = "Sensitive Data Found"
                }
            };
        }

        /// <summary>
        /// Starts as an empty list, not null, so GetFileTag on a config made with new returns null
        /// instead of throwing.
        /// </summary>
        public IEnumerable<FileTag> FileTags { get; set; } = new List<FileTag>();
    }

    public static class FileTaggingConfigExtensions
    {
        public static FileTag GetFileTag(this FileTaggingConfig fileTaggingConfig, FileTagType fileTagType)
        {
            // Returns the first tag whose type matches, or null when no tag has that type.
            return fileTaggingConfig.FileTags.FirstOrDefault(fileTag => fileTag.FileTagType == fileTagType);
        }
    }

    public sealed class FileTagKey
    {
        public string DefaultName { get; set; }
        public string CustomName { get; set; }
    }

    public sealed class FileTagValue : IEquatable<FileTagValue>
    {
        /// <summary>
        /// A single comparer is shared by all instances. Equals and GetHashCode both use it, so
        /// values that compare equal also hash alike.
        /// </summary>
        private static readonly FileTagValueEqualityComparer EqualityComparer = new();

        public string DefaultName { get; set; }
        public string CustomName { get; set; }

        public override bool Equals(object obj)
        {
            // Anything that is not a FileTagValue, null included, is unequal.
            return obj is FileTagValue other && Equals(other);
        }

        public bool Equals(FileTagValue other)
        {
            return EqualityComparer.Equals(this, other);
        }

        public override int GetHashCode()
        {
            return EqualityComparer.GetHashCode(this);
        }
    }
}
