/*
 * Maps a MetaDefender core model to its DTO, or returns null for a null core;
 * CorePoolToCorePoolDtoConverter uses it as a method-group Select. The API key is copied as is,
 * and DisplayName comes from the model's DisplayName method.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal static class MetaDefenderToMetaDefenderDtoConverter
    {
        public static MetaDefenderCoreDto Convert(MetaDefenderCore metaDefenderCore)
        {
            if (metaDefenderCore == null)
            {
                return null;
            }

            return new MetaDefenderCoreDto
            {
                ApiKey = metaDefenderCore.ApiKey,
                WorkflowRule = metaDefenderCore.WorkflowRule,
                Id = metaDefenderCore.Id,
                Timeout = metaDefenderCore.Timeout,
                Url = metaDefenderCore.Url,
                UserAgent = metaDefenderCore.UserAgent,
                DisplayName = metaDefenderCore.DisplayName()
            };
        }
    }
}
