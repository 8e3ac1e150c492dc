/*
 * Defines a query whose Execute returns a GetSmtpConfigQueryResponse.
 */
namespace jalridex.mdcs.api.gateway
{
    public interface IGetSmtpConfigDtoQuery
    {
        Task<GetSmtpConfigQueryResponse> Execute(CancellationToken cancellationToken = default);
    }
}
