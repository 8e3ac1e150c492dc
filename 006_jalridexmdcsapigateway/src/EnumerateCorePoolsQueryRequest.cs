/*
 * MediatR query without parameters that asks for the list of core pools.
 */
using MediatR;

using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.api.gateway;

[ExcludeFromCodeCoverage]
public sealed class EnumerateCorePoolsQueryRequest : IRequest<EnumerateCorePoolsQueryResponse>
{
}
