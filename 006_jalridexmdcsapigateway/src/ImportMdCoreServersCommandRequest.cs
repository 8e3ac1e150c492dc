using MediatR;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Define a request for importing MetaDefender Core server instances.
/// </summary>
internal sealed class ImportMdCoreServersCommandRequest : IRequest<ImportMdCoreServersCommandResponse>
{
    /// <summary>
    /// List of <see cref="MetaDefenderCore"/>s to import.
    /// </summary>
    public IEnumerable<MetaDefenderCore> MetaDefenderCoreServers { get; init; }
}
