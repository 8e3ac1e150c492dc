/*
 * Defines a query whose Execute returns a GetScanSchedulesCountDto.
 */
namespace jalridex.mdcs.api.gateway
{
    public interface IGetScanSchedulesCountQuery
    {
        Task<GetScanSchedulesCountDto> Execute(CancellationToken cancellationToken = default);
    }
}
