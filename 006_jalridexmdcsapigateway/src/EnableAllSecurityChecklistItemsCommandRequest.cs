/*
 * MediatR request carrying only the identifier of the target storage.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

public sealed class EnableAllSecurityChecklistItemsCommandRequest: IRequest<EnableAllSecurityChecklistItemsCommandResponse>
{
    internal string StorageId { get; init; }
}
