using MediatR;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Define a request for importing core pools.
/// </summary>
internal sealed class ImportCorePoolsCommandRequest : IRequest<ImportCorePoolsCommandResponse>
{
    /// <summary>
    /// List of <see cref="CorePool"/>s to import.
    /// </summary>
    public IEnumerable<CorePool> CorePools { get; init; }
}
