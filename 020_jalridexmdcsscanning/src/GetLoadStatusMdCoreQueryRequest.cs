/*
 * Holds the base address of the scan instance whose readiness is probed.
 */
using MediatR;

namespace jalridex.mdcs.scanning;

public sealed class GetLoadStatusMdCoreQueryRequest : IRequest<GetLoadStatusMdCoreQueryResponse>
{
    public required string Url { get; init; }
}
