/*
 * Defines a query whose Execute returns a BuildVersionDto.
 */
namespace jalridex.mdcs.api.gateway
{
    public interface IGetBuildVersionDtoQuery
    {
        Task<BuildVersionDto> Execute(CancellationToken cancellationToken = default);
    }
}
