/*
 * Internal MediatR request to delete the core pool that has the given id.
 */
using MediatR;

using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.api.gateway;

[ExcludeFromCodeCoverage]
internal sealed class DeleteCorePoolCommandRequest : IRequest<DeleteCorePoolCommandResponse>
{
    internal string Id { get; init; }
}
