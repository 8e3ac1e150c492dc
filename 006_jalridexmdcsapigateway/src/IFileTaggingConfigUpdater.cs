/*
 * Returns a FileTaggingConfig updated from the current config and incoming DTO, synchronously.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal interface IFileTaggingConfigUpdater
    {
        FileTaggingConfig UpdateFileTaggingConfig(FileTaggingConfig fileTaggingConfig, FileTaggingConfigDto fileTaggingConfigParams);
    }
}
