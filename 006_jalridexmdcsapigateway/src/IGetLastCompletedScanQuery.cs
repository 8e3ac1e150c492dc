/*
 * Defines a query whose Execute returns a ScanDto.
 */
namespace jalridex.mdcs.api.gateway
{
    public interface IGetLastCompletedScanQuery
    {
        Task<ScanDto> Execute(CancellationToken cancellationToken = default);
    }
}
