using MediatR;

namespace jalridex.mdcs.api.gateway;

/// <summary>
///     Send Delete by Id model
/// </summary>
public sealed  class DeleteMetaDefenderCoreCommandRequest : IRequest<DeleteMetaDefenderCoreCommandResponse>
{
    /// <summary>
    /// Only the id is sent; the server and its pool are loaded by the pipeline.
    /// </summary>
    internal string MetaDefenderCoreId { get; init; }
}
