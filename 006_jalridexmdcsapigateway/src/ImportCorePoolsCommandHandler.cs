using MediatR;

using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Imports pools whose ids are not yet stored, renames clashing names and skips pools that have no
/// servers.
/// </summary>
internal sealed class ImportCorePoolsCommandHandler : IRequestHandler<ImportCorePoolsCommandRequest, ImportCorePoolsCommandResponse>
{
    private readonly ICorePoolProvider _corePoolProvider;
    private readonly ICorePoolEventPublisher _corePoolEventPublisher;
    private readonly IMetaDefenderCoreProvider _metaDefenderCoreProvider;

    public ImportCorePoolsCommandHandler(
        ICorePoolProvider corePoolProvider,
        ICorePoolEventPublisher corePoolEventPublisher,
        IMetaDefenderCoreProvider metaDefenderCoreProvider)
    {
        _corePoolProvider = corePoolProvider ?? throw new ArgumentNullException(nameof(corePoolProvider));
        _corePoolEventPublisher = corePoolEventPublisher ?? throw new ArgumentNullException(nameof(corePoolEventPublisher));
        _metaDefenderCoreProvider = metaDefenderCoreProvider ?? throw new ArgumentNullException(nameof(metaDefenderCoreProvider));
    }

    public async Task<ImportCorePoolsCommandResponse> Handle(
        ImportCorePoolsCommandRequest request,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var allCorePools = await _corePoolProvider
            .GetAll(cancellationToken)
            .ConfigureAwait(false);

        // Materialised once because the list is used both for the id filter and for the name
        // check.
        var allCorePoolsList = allCorePools.ToList();

        // Pools whose id already exists are dropped, so an import run twice adds nothing new.
        var corePoolsFromImport = request.CorePools
            .Except(allCorePoolsList,
                new CorePoolEqualityComparer(CorePoolEqualityStrategy.ById)).ToList();

        // Must run before AddMany so that renamed names are the ones stored.
        RenameCorePoolsIfNameAlreadyExistsInDb(allCorePoolsList, corePoolsFromImport);

        // Pools that no server refers to are left out of the add and their ids are returned to the
        // caller.
        var emptyCorePools = await GetEmptyCorePools(corePoolsFromImport, cancellationToken)
            .ConfigureAwait(false);

        var corePoolsToAdd = corePoolsFromImport
            .Except(emptyCorePools, new CorePoolEqualityComparer(CorePoolEqualityStrategy.ById)).ToList();

        if (corePoolsToAdd.Any())
        {
            await _corePoolProvider.AddMany(corePoolsToAdd, cancellationToken).ConfigureAwait(false);
            // Each publish is awaited in turn.
            foreach (var e in corePoolsToAdd)
                await _corePoolEventPublisher.PublishCorePoolAddedEvent(e.Id, cancellationToken)
                    .ConfigureAwait(false);
        }

        return new ImportCorePoolsCommandResponse
        {
            Result = RestResponse.ResultType.Success,
            EmptyCorePoolsIds = emptyCorePools.Select(e => e.Id)
        };
    }

    private static void RenameCorePoolsIfNameAlreadyExistsInDb(
        IEnumerable<CorePool> existingCorePools, IEnumerable<CorePool> corePoolsToAdd)
    {
        // Changes the imported objects in place. For example, a clash on "Main" with id "abc"
        // gives "Main abc". Only stored names are compared, not other imported names.
        corePoolsToAdd.ForEach(e => e.Name =
            existingCorePools.Any(f => string.Equals(f.Name, e.Name)) ? $"{e.Name} {e.Id}" : e.Name);
    }

    private async Task<List<CorePool>> GetEmptyCorePools(
        List<CorePool> allCorePools, CancellationToken cancellationToken
    )
    {
        cancellationToken.ThrowIfCancellationRequested();

        var mdCores = await _metaDefenderCoreProvider.GetAll(cancellationToken)
            .ConfigureAwait(false);

        var emptyCorePools = new List<CorePool>();
        // A pool is empty when no server's CorePoolId equals its id.
        allCorePools.ForEach(o =>
        {
            if (mdCores.All(item => !string.Equals(item.CorePoolId, o.Id)))
                emptyCorePools.Add(o);
        });

        return emptyCorePools.ToList();
    }
}
