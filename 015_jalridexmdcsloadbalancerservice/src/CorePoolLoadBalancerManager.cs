/*
 * Keeps one round-robin load balancer for each core pool in a concurrent dictionary keyed by pool
 * ID. InitializeLoadBalancers fills the dictionary from every pool the pool provider returns,
 * fetching each pool's cores, and UpdateLoadBalancers later applies add, delete or refresh events
 * to the same dictionary. GetLoadBalancer is the lookup for callers and throws
 * LoadBalancerNotFoundException for an ID it does not hold. Every balancer gets the single hash
 * cache service built in the constructor, and the unavailability keys it writes are built from the
 * core ID alone, so a core marked unavailable is seen that way by every balancer that lists it.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdss.caching;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.load.balancer.service
{
    internal sealed class CorePoolLoadBalancerManager : ICorePoolLoadBalancerManager
    {
        /// <summary>
        /// ConcurrentDictionary lets event-driven adds, removals and caller lookups run on
        /// different threads without an explicit lock.
        /// </summary>
        private readonly ConcurrentDictionary<string, ICorePoolLoadBalancer> _loadBalancers = new();

        private readonly ICorePoolProvider _corePoolProvider;
        private readonly ICacheHashService _cacheHashService;
        private readonly IMetaDefenderCoreProvider _metaDefenderCoreProvider;

        public CorePoolLoadBalancerManager(ICorePoolProvider corePoolProvider, IMetaDefenderCoreProvider metaDefenderCoreProvider,
            ICacheServiceFactory cacheServiceFactory)
        {
            _corePoolProvider =
                corePoolProvider ?? throw new ArgumentNullException(nameof(corePoolProvider));
            _metaDefenderCoreProvider = metaDefenderCoreProvider ?? throw new ArgumentNullException(nameof(metaDefenderCoreProvider));
            // Created once here and handed to every balancer, so all pools read and write the same
            // cache.
            _cacheHashService = (cacheServiceFactory ?? throw new ArgumentNullException(nameof(cacheServiceFactory)))
                .CreateHashService();
        }

        public async Task InitializeLoadBalancers(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The pool list is awaited in full before any balancer is built, and every pool goes
            // through AddLoadBalancerToDictionary, so a pool ID that is already present is logged
            // as an error and its existing balancer is kept.
            await (await _corePoolProvider.GetAll(cancellationToken).ConfigureAwait(false))
                .ForEachAsync(async (corePool, token) => { await AddLoadBalancerToDictionary(corePool, token).ConfigureAwait(false); }
                    , cancellationToken).ConfigureAwait(false);
        }

        public ICorePoolLoadBalancer GetLoadBalancer(string corePoolId)
        {
            // A null ID makes ContainsKey throw ArgumentNullException rather than the not-found
            // exception.
            if (!_loadBalancers.ContainsKey(corePoolId))
            {
                throw new LoadBalancerNotFoundException(
                    $"MetaDefender Core pool with ID {corePoolId} not found");
            }

            return _loadBalancers[corePoolId];
        }

        public async Task UpdateLoadBalancers(CorePoolUpdatedEvent corePoolUpdatedEvent, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Add reads the pool from the provider and builds a new balancer, Delete only drops
            // the entry, and Update keeps the existing balancer object and swaps its core list.
            switch (corePoolUpdatedEvent.CorePoolUpdateType)
            {
                case CorePoolUpdateType.Add:
                    await AddLoadBalancer(corePoolUpdatedEvent.CorePoolId, cancellationToken).ConfigureAwait(false);
                    break;
                case CorePoolUpdateType.Delete:
                    DeleteLoadBalancer(corePoolUpdatedEvent.CorePoolId);
                    break;
                case CorePoolUpdateType.Update:
                    await RefreshLoadBalancer(corePoolUpdatedEvent.CorePoolId, cancellationToken).ConfigureAwait(false);
                    break;
                default:
                    // Any enum value outside the three handled cases is rejected here, with the
                    // enum's type name given as the parameter name.
                    throw new ArgumentOutOfRangeException(nameof(CorePoolUpdateType));
            }
        }

        private async Task AddLoadBalancer(string corePoolId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Fetches the pool by ID, then shares the same build-and-insert path used during
            // initialization.
            CorePool corePool = await _corePoolProvider.GetById(corePoolId, cancellationToken).ConfigureAwait(false);

            await AddLoadBalancerToDictionary(corePool, cancellationToken).ConfigureAwait(false);
        }

        private async Task AddLoadBalancerToDictionary(CorePool corePool, CancellationToken cancellationToken)
        {
            var getMetaDefenderCoresTask =
                await _metaDefenderCoreProvider.GetAllByCorePoolId(corePool.Id, cancellationToken).ConfigureAwait(false);
            // The balancer is built, and its core list loaded and logged, before TryAdd runs;
            // TryAdd returns false if the ID is already present, and the new balancer is then
            // dropped, so an Add event never replaces an existing pool's cores.
            if (_loadBalancers.TryAdd(corePool.Id,
                    new RoundRobinCorePoolLoadBalancer(getMetaDefenderCoresTask, corePool, _cacheHashService)))
            {
                Log.Information(
                    "Successfully added load balancer associated with pool ID {corePoolId} ({corePoolName}) to the load balancer dictionary",
                    corePool.Id, corePool.Name);
            }
            else
            {
                Log.Error(
                    "Tried to add load balancer associated with pool ID {corePoolId} ({corePoolName}) to the load balancer dictionary but failed",
                    corePool.Id, corePool.Name);
            }
        }

        private void DeleteLoadBalancer(string corePoolId)
        {
            // Removing an ID that is not present is not an error; it is only logged.
            if (_loadBalancers.TryRemove(corePoolId, out _))
            {
                Log.Information(
                    "The load balancer associated with pool ID {corePoolId} was successfully removed from the load balancer dictionary",
                    corePoolId);
            }
            else
            {
                Log.Information(
                    "Tried to remove load balancer associated with pool ID {corePoolId} from the load balancer dictionary but failed",
                    corePoolId);
            }
        }

        private async Task RefreshLoadBalancer(string corePoolId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The cores are fetched before the lookup, so this database read happens even when the
            // pool has no balancer.
            var mdCores = await _metaDefenderCoreProvider.GetAllByCorePoolId(corePoolId, cancellationToken).ConfigureAwait(false);

            try
            {
                ICorePoolLoadBalancer loadBalancer = GetLoadBalancer(corePoolId);
                // The existing balancer object is kept and only its core list is swapped, so
                // callers already holding it see the new cores; because a new circular list is
                // built, the rotation starts over.
                loadBalancer.LoadMdCoresList(mdCores);
            }
            catch (LoadBalancerNotFoundException e)
            {
                Log.Error(e, "The load balancer associated with MetaDefender Core pool (ID: {corePoolId}) failed to be refreshed", corePoolId);
                // An Update for an unknown pool is logged and swallowed: no balancer is created
                // and nothing is rethrown.
                return;
            }

            Log.Information(
                "The load balancer associated with pool ID {corePoolId} was refreshed",
                corePoolId);
        }
    }
}
