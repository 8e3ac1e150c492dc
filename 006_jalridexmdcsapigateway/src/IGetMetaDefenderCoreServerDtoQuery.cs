/*
 * Defines a query whose Execute returns a MetaDefenderCoreDto.
 */
namespace jalridex.mdcs.api.gateway
{
    public interface IGetMetaDefenderCoreServerDtoQuery
    {
        Task<MetaDefenderCoreDto> Execute(CancellationToken cancellationToken = default);
    }
}
