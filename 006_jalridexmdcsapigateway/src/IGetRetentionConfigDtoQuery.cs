/*
 * Defines a query whose Execute returns a RetentionConfigDto.
 */
namespace jalridex.mdcs.api.gateway
{
    public interface IGetRetentionConfigDtoQuery
    {
        Task<RetentionConfigDto> Execute(CancellationToken cancellationToken = default);
    }
}
