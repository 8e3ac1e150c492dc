/*
 * Defines a query whose Execute returns a ScheduledScanInfoDto.
 */
namespace jalridex.mdcs.api.gateway
{
    public interface IGetNextScheduledScanQuery
    {
        Task<ScheduledScanInfoDto> Execute(CancellationToken cancellationToken = default);
    }
}
