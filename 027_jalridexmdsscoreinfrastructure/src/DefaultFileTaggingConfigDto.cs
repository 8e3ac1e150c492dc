/*
 * Builds the default tagging configuration: three enabled tags for the scan result, the file id
 * and the analysis timestamp, each with a FileTagType matching its key name. Every call creates
 * new objects, so a caller may edit the returned configuration without affecting later defaults.
 */
namespace jalridex.mdss.core.infrastructure
{
    public static class DefaultFileTaggingConfigDto
    {
        /// <summary>
        /// Tags appear in this order in FileTags: result, file id, analysis timestamp.
        /// </summary>
        public static TaggingRemediationConfigDto Create()
        {
            return new TaggingRemediationConfigDto
            {
                FileTags =
                [
                    CreateMetaDefenderResultFileTag(),
                    CreateMetaDefenderFileIdFileTag(),
                    CreateMetaDefenderAnalysisTimestampFileTag(),
                ]
            };
        }


        /// <summary>
        /// Default and custom names start identical, so an unedited key's custom name equals its
        /// default.
        /// </summary>
        private static FileTagKey CreateFileTagKey(string keyName)
        {
            return new FileTagKey
            {
                DefaultName = keyName,
                CustomName = keyName,
            };
        }

        private static FileTagValue CreateFileTagValue(string valueName)
        {
            return new FileTagValue
            {
                DefaultName = valueName,
                CustomName = valueName,
            };
        }

        private static FileTag CreateMetaDefenderResultFileTag()
        {
            return new FileTag
            {
                FileTagKey = CreateFileTagKey("MetaDefenderResult"),
                CustomValues = CreateMetaDefenderResultValues(),
                IsEnabled = true,
                FileTagType = FileTagType.MetaDefenderResult
            };
        }

        /// <summary>
        /// Seven predefined result labels in this order, one FileTagValue each, with equal default
        /// and custom names.
        /// </summary>
        private static FileTagValue[] CreateMetaDefenderResultValues()
        {
            return new[]
            {
                CreateFileTagValue("No Threat Detected"),
                CreateFileTagValue("Infected"),
                CreateFileTagValue("Suspicious"),
                CreateFileTagValue("Allowlisted"),
                CreateFileTagValue("Blocklisted"),
                CreateFileTagValue("Potentially Vulnerable File"),
                CreateFileTagValue("Sensitive Data Found")
            };
        }

        /// <summary>
        /// Like the timestamp tag, this tag has no predefined values, only an empty array.
        /// </summary>
        private static FileTag CreateMetaDefenderFileIdFileTag()
        {
            return new FileTag
            {
                FileTagKey = CreateFileTagKey("MetaDefenderFileId"),
                CustomValues = Array.Empty<FileTagValue>(),
                IsEnabled = true,
                FileTagType = FileTagType.MetaDefenderFileId
            };
        }

        private static FileTag CreateMetaDefenderAnalysisTimestampFileTag()
        {
            return new FileTag
            {
                FileTagKey = CreateFileTagKey("MetaDefenderAnalysisTimestamp"),
                CustomValues = Array.Empty<FileTagValue>(),
                IsEnabled = true,
                FileTagType = FileTagType.MetaDefenderAnalysisTimestamp
            };
        }
    }
}
