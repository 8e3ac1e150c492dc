/*
 * Answers a MediatR query for all tenants by reading them from the tenant repository and mapping
 * each one to a TenantDto inside a REST-style response. A successful read sets the success result
 * type, message key and text. Any failure other than cancellation is logged and turned into an
 * error response with no tenant list, while cancellation propagates to the caller.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
internal sealed class GetTenantsQueryRequest : IRequest<GetTenantsQueryResponse>;

[Serializable]
internal sealed class GetTenantsQueryResponse : global::jalridex.mdss.core.infrastructure.RestResponse
{
    /// <summary>
    /// Left null unless the success path assigns it; the error response relies on that.
    /// </summary>
    public IEnumerable<TenantDto> Tenants { get; set; } = null!;
}

internal sealed class GetTenantsQueryHandler : IRequestHandler<GetTenantsQueryRequest, GetTenantsQueryResponse>
{
    private readonly ITenantRepository _tenantRepository;

    public GetTenantsQueryHandler(ITenantRepository tenantRepository)
    {
        _tenantRepository = tenantRepository ?? throw new ArgumentNullException(nameof(tenantRepository));
    }

    public async Task<GetTenantsQueryResponse> Handle(GetTenantsQueryRequest request, CancellationToken cancellationToken)
    {
        // This check sits before the try block, so a token that is already cancelled throws
        // instead of becoming an error response.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var tenants = await _tenantRepository.GetAll(cancellationToken);

            // Select is deferred: the mapping to TenantDto runs when the caller enumerates
            // Tenants, after this method has returned.
            var tenantDtos = tenants.Select(x => new TenantDto
            {
                Id = x.Id,
                CustomerName = x.CustomerName,
                CreatedAt = x.CreatedAt,
                LastUpdated = x.LastUpdated
            });

            return new GetTenantsQueryResponse
            {
                Result = RestResponse.ResultType.Success,
                Tenants = tenantDtos,
                ResponseKey = "REST_API_MSG_SUCCESS",
                ResponseMessage = "Successful request"
            };
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Log.Error(e, "Failed to get tenants");
            // Tenants is not set here, so it keeps its null initializer.
            return new GetTenantsQueryResponse
            {
                Result = RestResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occured"
            };
        }
    }
}
