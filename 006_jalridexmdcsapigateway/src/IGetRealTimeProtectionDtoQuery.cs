/*
 * Defines a query whose Execute returns a RealTimeScanDto.
 */
namespace jalridex.mdcs.api.gateway
{
    public interface IGetRealTimeProtectionDtoQuery
    {
        Task<RealTimeScanDto> Execute(CancellationToken cancellationToken = default);
    }
}
