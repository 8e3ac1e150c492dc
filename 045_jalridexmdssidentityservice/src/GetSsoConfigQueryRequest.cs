using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

/// <summary>
///     Represents a request to retrieve the SSO configuration
/// </summary>
internal sealed class GetSsoConfigQueryRequest : IRequest<GetSsoConfigQueryResponse>
{
    /// <summary>
    /// Provider and SsoType are used only as filters when QueryToCall is GetByFilter.
    /// </summary>
    public SingleSignOnProvider? Provider { get; set; }
    public SingleSignOnType? SsoType { get; set; }
    
    public SsoConfigQueryToCall QueryToCall { get; set; }
}
