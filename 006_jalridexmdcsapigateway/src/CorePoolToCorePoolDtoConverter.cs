/*
 * Builds a core pool DTO from the model plus optional caller-supplied lists. The storages using
 * the pool are attached as given, and each core is mapped through
 * MetaDefenderToMetaDefenderDtoConverter.
 */
using System.Collections.Generic;
using System.Linq;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal static class CorePoolToCorePoolDtoConverter
    {
        public static CorePoolDto Convert(CorePool corePool, IEnumerable<StorageLiteDto> usedByList = null, IEnumerable<MetaDefenderCore> mdCores = null)
        {
            // A null pool returns null, and a null core list leaves MdCores null rather than
            // empty.
            if (corePool == null)
            {
                return null;
            }

            return new CorePoolDto
            {
                Id = corePool.Id,
                Name = corePool.Name,
                UsedBy = usedByList,
                MdCores = mdCores != null ? mdCores.Select(MetaDefenderToMetaDefenderDtoConverter.Convert) : null
            };
        }
    }
}
