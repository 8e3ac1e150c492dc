/*
 * Hands out a pool's MetaDefender cores in turn from a circular list and skips cores marked
 * unavailable. A mark is a cache key made of a fixed prefix plus the core ID, written with the
 * expiry from EnvironmentVariable, so a core counts as available again once the key expires, with
 * no further call here. When the pool holds one core, or every core is marked, the next core in
 * the rotation is returned anyway, so a non-empty pool always yields a core. LoadMdCoresList
 * replaces the whole ring; the constructor calls it, and the manager calls it on refresh.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using jalridex.mdss.caching;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.load.balancer.service
{
    internal sealed class RoundRobinCorePoolLoadBalancer : ICorePoolLoadBalancer
    {
        private const string MetaDefenderCoreUnavailablePrefix = "MDSS-Cache-MetaDefender-Core-Unavailable.";

        private readonly CorePool _corePool;
        private readonly ICacheHashService _cacheHashService;
        /// <summary>
        /// Not readonly because LoadMdCoresList replaces it as a whole; no lock guards the swap.
        /// </summary>
        private CircularLinkedList<MetaDefenderCore> _metaDefenderCoresCircularList;

        public RoundRobinCorePoolLoadBalancer(
            IEnumerable<MetaDefenderCore> metaDefenderCores, CorePool corePool, ICacheHashService cacheHashService)
        {
            _corePool = corePool ?? throw new ArgumentNullException(nameof(corePool));
            _cacheHashService = cacheHashService ?? throw new ArgumentNullException(nameof(cacheHashService));
            // Checked after the other fields are set but before the list is loaded, so a null list
            // never reaches LoadMdCoresList from here.
            if (metaDefenderCores == null) throw new ArgumentNullException(nameof(metaDefenderCores));

            LoadMdCoresList(metaDefenderCores);
        }

        public async Task<MetaDefenderCore> GetNextAvailableMdCore(CancellationToken cancellationToken = default)
        {
            MetaDefenderCore nextMdCore;
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The single-core check avoids any cache lookup; the all-unavailable check costs
                // one cache lookup per core. With three cores all marked, the count is 3 of 3, so
                // Next() is returned even though that core is marked.
                if (LoadBalancerContainsOnlyOneMdCore() || await AllMdCoresAreUnavailable(cancellationToken).ConfigureAwait(false))
                {
                    var firstMdCore = _metaDefenderCoresCircularList.Next();
                    LogNextMetaDefenderCoreReturned(firstMdCore);
                    return firstMdCore;
                }

                // With ring A, B, C and only B marked, a call that would land on B moves on to C;
                // the loop ends because the check above found at least one unmarked core.
                do
                {
                    nextMdCore = _metaDefenderCoresCircularList.Next();
                } while (await IsUnavailable(nextMdCore.Id, cancellationToken).ConfigureAwait(false));
            }
            catch (EmptyListException)
            {
                // An EmptyListException raised inside the try, for a pool with no cores, is turned
                // into CorePoolEmptyException naming the pool.
                throw new CorePoolEmptyException(
                    $"Cannot retrieve the next MetaDefender Core server because the Core Pool named {_corePool.Name} with ID {_corePool.Id} is empty");
            }

            LogNextMetaDefenderCoreReturned(nextMdCore);
            return nextMdCore;
        }

        private void LogNextMetaDefenderCoreReturned(MetaDefenderCore nextMdCore)
        {
            Log.Information(
                "Load balancer associated to core pool with ID {corePoolId} returned the MetaDefender Core server with URL {nextMdCoreUrl} (Workflow rule: {nextMdCoreWorkflowRule})",
                _corePool.Id, nextMdCore.Url, nextMdCore.WorkflowRule);
        }

        public void LoadMdCoresList(IEnumerable<MetaDefenderCore> mdCores)
        {
            _metaDefenderCoresCircularList = new CircularLinkedList<MetaDefenderCore>(mdCores);
            Log.Information("Loaded MetaDefender Core list in load balancer associated to pool with ID {corePoolId} ({corePoolName})",
                _corePool.Id, _corePool.Name);
        }

        public async Task MakeMetaDefenderCoreUnavailable(string mdCoreId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Only whether the key exists matters, so the stored value is empty; marking the same
            // core again calls Set again with the same expiry settings.
            await _cacheHashService.Set(MetaDefenderCoreUnavailablePrefix + mdCoreId, string.Empty,
                new CacheOptions
                {
                    ExpirationTimeSpan = EnvironmentVariable.MetaDefenderCoreUnavailableTime,
                    ExpirationType = ExpirationType.LastSet
                }, cancellationToken).ConfigureAwait(false);

            Log.Information("The following MetaDefender Core server is now unavailable: {mdCoreId}", mdCoreId);
        }

        private bool LoadBalancerContainsOnlyOneMdCore() => _metaDefenderCoresCircularList.Count == 1;

        private async Task<bool> AllMdCoresAreUnavailable(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var coresCountInList = _metaDefenderCoresCircularList.Count;
            var unavailableCoresCount = await GetUnavailableCoresCount(cancellationToken).ConfigureAwait(false);

            // Compares the ring size with the number of marked cores: four cores with four marks
            // gives true, and four cores with three marks gives false.
            var allCoresAreUnavailable = coresCountInList == unavailableCoresCount;

            if (allCoresAreUnavailable)
            {
                Log.Information(
                    "All MetaDefender Cores in load balancer associated to pool with ID {corePoolId} ({corePoolName}) are unavailable. First MetaDefender Core from list will be used.",
                    _corePool.Id, _corePool.Name);
            }

            return allCoresAreUnavailable;
        }

        private async Task<int> GetUnavailableCoresCount(CancellationToken cancellationToken)
        {
            var counter = 0;
            // Iterates a list copy of the ring and checks each core in the cache in turn, so a
            // core listed twice is counted twice.
            foreach (var mdCore in _metaDefenderCoresCircularList.ToList())
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (await IsUnavailable(mdCore.Id, cancellationToken).ConfigureAwait(false))
                {
                    counter++;
                }
            }

            return counter;
        }

        /// <summary>
        /// Shared with MakeMetaDefenderCoreUnavailable through the same prefix-plus-ID key, so
        /// marks written by any balancer for this core ID are seen here.
        /// </summary>
        private async Task<bool> IsUnavailable(string mdCoreId, CancellationToken cancellationToken)
            => await _cacheHashService.CacheItemKeyExists(MetaDefenderCoreUnavailablePrefix + mdCoreId, cancellationToken).ConfigureAwait(false);
    }
}
