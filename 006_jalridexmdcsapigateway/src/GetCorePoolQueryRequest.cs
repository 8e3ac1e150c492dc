using MediatR;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Core Pool query request. Will be queried and eventually handled by <see cref="GetCorePoolQueryHandler"/>. Result is <see cref="GetCorePoolQueryResponse"/>
/// </summary>
public sealed class GetCorePoolQueryRequest : IRequest<GetCorePoolQueryResponse>
{
    /// <summary>
    /// init-only, so the id cannot change after the request is constructed.
    /// </summary>
    internal string CorePoolId { get; init; }
}
