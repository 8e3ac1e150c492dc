/*
 * Imports a batch of MetaDefender Core server records. Each incoming server is checked against the
 * stored servers, and any that count as already present are dropped. The remaining servers are
 * inserted in one call, and then a pool-updated event is published for each inserted server with
 * its pool id. Any exception along the way, cancellation included, is logged and turned into an
 * Error response instead of being rethrown. So an import that inserted servers but then failed to
 * publish an event still reports Error. The handler holds only its two injected services.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

using MediatR;

using MongoDB.Bson;

namespace jalridex.mdcs.api.gateway;

internal sealed class ImportMdCoreServersCommandHandler :
    IRequestHandler<ImportMdCoreServersCommandRequest, ImportMdCoreServersCommandResponse>
{
    private readonly IMetaDefenderCoreProvider _metaDefenderCoreProvider;
    private readonly ICorePoolEventPublisher _corePoolEventPublisher;

    public ImportMdCoreServersCommandHandler(
        IMetaDefenderCoreProvider metaDefenderCoreProvider,
        ICorePoolEventPublisher corePoolEventPublisher)
    {
        _metaDefenderCoreProvider = metaDefenderCoreProvider ?? throw new ArgumentNullException(nameof(metaDefenderCoreProvider));
        _corePoolEventPublisher = corePoolEventPublisher ?? throw new ArgumentNullException(nameof(corePoolEventPublisher));
    }

    /// <summary>
    /// Success is returned only when the duplicate checks, the insert and every event publish
    /// finish without throwing.
    /// </summary>
    public async Task<ImportMdCoreServersCommandResponse> Handle(
        ImportMdCoreServersCommandRequest request,
        CancellationToken cancellationToken)
    {
        try
        {
            await AddNewMdCoresFromImportedSettings(request, cancellationToken)
                .ConfigureAwait(false);

            return new ImportMdCoreServersCommandResponse
            {
                Result = ImportMdCoreServersCommandResponse.ResultType.Success,
            };
        }
        catch (Exception ex)
        {
            ServiceLogger.LogException(
                LoggerName.MdCoreImportService,
                "Unable to import MetaDefender Core servers",
                ex,
                LogLevel.Error);

            return new ImportMdCoreServersCommandResponse
            {
                Result = RestResponse.ResultType.Error
            };
        }
    }

    /// <summary>
    /// Servers in the same request are checked only against stored servers, not against each other.
    /// Nothing is inserted until the loop ends.
    /// </summary>
    private async Task AddNewMdCoresFromImportedSettings(
        ImportMdCoreServersCommandRequest request,
        CancellationToken cancellationToken
    )
    {
        cancellationToken.ThrowIfCancellationRequested();

        var mdCoresToAdd = new List<MetaDefenderCore>();
        foreach (var importedMdCore in request.MetaDefenderCoreServers)
        {
            bool isMdCoreAlreadyInDatabase = await IsMdCoreAlreadyInDatabase(importedMdCore, cancellationToken)
                .ConfigureAwait(false);
            if (!isMdCoreAlreadyInDatabase)
                mdCoresToAdd.Add(importedMdCore);
        }

        // An empty import, or one made up only of duplicates, skips the insert and publishes no
        // events.
        if (mdCoresToAdd.Any())
        {
            // The insert happens before any event is published. Three new servers in one pool give
            // one insert call followed by three events for that pool id.
            await _metaDefenderCoreProvider.InsertMany(mdCoresToAdd, cancellationToken).ConfigureAwait(false);
            // Each publish is awaited in turn.
            foreach (var e in mdCoresToAdd)
                await _corePoolEventPublisher.PublishCorePoolUpdatedEvent(e.CorePoolId, cancellationToken)
                    .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Returns true when a stored server counts as the same server. Otherwise it returns false, and
    /// it may first give the incoming server object a new Id so that the later insert does not
    /// reuse a stored Id.
    /// </summary>
    private async Task<bool> IsMdCoreAlreadyInDatabase(
        MetaDefenderCore metaDefenderCore,
        CancellationToken cancellationToken
    )
    {
        // The full stored list is reloaded for every imported server. ToList is needed because the
        // lookups below use List.Find.
        var existingMdCores = (await _metaDefenderCoreProvider.GetAll(cancellationToken).ConfigureAwait(false))
            .ToList();

        // Cloud entries match only when all properties are equal; other servers match on IP,
        // workflow rule and pool, as an added server is checked for duplicates.
        var sameMdCoreInDb = metaDefenderCore.IsMdCloud()
            ? existingMdCores.Find(m =>
                new MetaDefenderEqualityComparer(MetaDefenderEqualityStrategy.ByAllFields).Equals(m,
                    metaDefenderCore))
            : existingMdCores.Find(m =>
                new MetaDefenderEqualityComparer(MetaDefenderEqualityStrategy.ByIpAndWorkflowRuleAndCorePoolId).Equals(m,
                    metaDefenderCore));
        if (sameMdCoreInDb != null) return true;

        // A server that is not a duplicate but shares its Id with a stored server is still
        // imported, under a freshly generated ObjectId string. For example, a non-cloud server
        // with a new IP and a stored server's Id is added as a new record.
        var hasSameIdInDb = existingMdCores.Find(m => string.Equals(m.Id, metaDefenderCore.Id, StringComparison.Ordinal));
        if (hasSameIdInDb != null)
            metaDefenderCore.Id = ObjectId.GenerateNewId().ToString();

        return false;
    }
}
