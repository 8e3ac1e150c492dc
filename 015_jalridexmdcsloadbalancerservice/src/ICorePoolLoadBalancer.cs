/*
 * Two contracts. The first is a balancer for one core pool that hands out engines and can mark one
 * unavailable. The second is a manager that builds, looks up and updates these balancers by pool
 * id.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.load.balancer.service
{
    internal interface ICorePoolLoadBalancer
    {
        Task<MetaDefenderCore> GetNextAvailableMdCore(CancellationToken cancellationToken = default);
        void LoadMdCoresList(IEnumerable<MetaDefenderCore> mdCores);
        Task MakeMetaDefenderCoreUnavailable(string mdCoreId, CancellationToken cancellationToken = default);
    }

    internal interface ICorePoolLoadBalancerManager
    {
        Task InitializeLoadBalancers(CancellationToken cancellationToken = default);
        /// <summary>
        /// LoadBalancerService expects LoadBalancerNotFoundException from here when the pool id is
        /// unknown.
        /// </summary>
        ICorePoolLoadBalancer GetLoadBalancer(string corePoolId);
        Task UpdateLoadBalancers(CorePoolUpdatedEvent corePoolUpdatedEvent, CancellationToken cancellationToken = default);
    }
}
