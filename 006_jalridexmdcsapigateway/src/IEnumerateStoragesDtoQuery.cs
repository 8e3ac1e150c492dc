/*
 * Defines a query whose Execute returns an EnumerateStoragesDto.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway
{
    public interface IEnumerateStoragesDtoQuery
    {
        Task<EnumerateStoragesDto> Execute(CancellationToken cancellationToken = default);
    }
}
