/*
 * Sets up scan pool load balancing at startup and keeps it current from event-bus messages.
 * OnStarted initializes load balancers for every stored tenant. It falls back to a single empty
 * tenant id when multi-tenancy is off and no tenants exist. Only after that does it subscribe the
 * two handlers. Each handler creates its own DI scope, sets the tenant context from the incoming
 * event, and then works through the scan pool load balancer manager. The unavailable-instance
 * handler also puts the affected object back on the bus for another scan attempt.
 */
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.scanning.service;

internal sealed class LoadBalancerService(
    IEventBusService eventBusService,
    IServiceScopeFactory serviceScopeFactory) : ILoadBalancerService
{
    private readonly IEventBusService _eventBusService = 
        eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
    
    private readonly IServiceScopeFactory _serviceScopeFactory = 
        serviceScopeFactory ?? throw new ArgumentNullException(nameof(serviceScopeFactory));
    
    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // One scope serves the whole startup pass, so every tenant iteration resolves its services
        // from the same scope.
        using var scope = _serviceScopeFactory.CreateScope();
        
        // Multi-Tenant environment
        var tenantRepository = scope.ServiceProvider.GetRequiredService<ITenantRepository>();
        var tenants = await tenantRepository.GetAll(cancellationToken);
        
        foreach (var tenant in tenants)
        {
            // Configure tenant provider for each tenant
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            // The tenant context is set before the manager is resolved and used, so the
            // initialization that follows runs under this tenant's id.
            tenantProvider.ConfigureFromTenant(tenant.Id);
            
            // MDSS load balancing
            var loadBalancerManager = scope.ServiceProvider.GetRequiredService<IScanPoolLoadBalancerManager>();
            await loadBalancerManager.InitializeLoadBalancers(tenant.Id, cancellationToken);
        }
        
        // Legacy single-tenant environment
        if (!EnvironmentVariable.MultiTenantEnabled && !tenants.Any())
        {
            // This branch runs only when multi-tenancy is disabled and the repository returned no
            // tenants. If multi-tenancy is enabled and no tenants exist, no load balancers are
            // initialized at all.
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            var tenantId = string.Empty;
            
            tenantProvider.ConfigureFromTenant(tenantId);
            
            // MDSS load balancing
            var loadBalancerManager = scope.ServiceProvider.GetRequiredService<IScanPoolLoadBalancerManager>();
            await loadBalancerManager.InitializeLoadBalancers(tenantId, cancellationToken);
        }
        
        // Subscribing comes after initialization, so refresh and unavailability events are not
        // handled by this service before the startup load balancers exist.
        await _eventBusService.SubscribeToRefreshScanPoolEvent(RefreshScanPoolEventHandler, cancellationToken);
        await _eventBusService.SubscribeToScanInstanceUnavailableEvent(ScanInstanceUnavailableEventHandler, cancellationToken);
    }

    /// <summary>
    /// Each refresh event gets its own scope, so scoped services such as the tenant provider are
    /// not shared between concurrently handled events.
    /// </summary>
    private async Task RefreshScanPoolEventHandler(RefreshScanPoolEvent refreshScanPoolEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        using var scope = _serviceScopeFactory.CreateScope();
        
        // Configure tenant provider to handle thread context
        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        // The tenant provider must be configured from the event before the manager is resolved, so
        // the update applies to the tenant named in the event.
        tenantProvider.ConfigureFromEvent(refreshScanPoolEvent);
        
        var loadBalancerManager = scope.ServiceProvider.GetRequiredService<IScanPoolLoadBalancerManager>();
        await loadBalancerManager.UpdateLoadBalancers(refreshScanPoolEvent, cancellationToken);
    }

    /// <summary>
    /// Marks a scan instance as unavailable in the pool the object was using, then republishes the
    /// object as ready for scan so it can be retried.
    /// </summary>
    private async Task ScanInstanceUnavailableEventHandler(ScanInstanceUnavailableEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        using var scope = _serviceScopeFactory.CreateScope();
        
        // Configure tenant provider to handle thread context
        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        tenantProvider.ConfigureFromEvent(message);
        
        var loadBalancerManager = scope.ServiceProvider.GetRequiredService<IScanPoolLoadBalancerManager>();
        
        try
        {
            // The failover pool id is used when the object was being scanned through its failover
            // pool. Otherwise the primary pool id is used, so the instance is marked in the pool
            // that actually served it.
            var loadBalancer = await loadBalancerManager.GetLoadBalancer(
                message.IsUsingFailOverPool ? message.FailOverScanPoolId : message.ScanPoolId,
                cancellationToken);
            
            await loadBalancer.MakeScanInstanceUnavailable(message.ScanInstanceId, cancellationToken);
        }
        catch (LoadBalancerNotFoundException e)
        {
            // Only LoadBalancerNotFoundException is caught here. Any other exception from the
            // lookup or from marking the instance propagates out of the handler.
            Log.Error(e, 
                "ScanInstanceUnavailableEventHandler: Failed to make Scan Instance with ID {ScanInstanceId} unavailable because the load balancer associated with the Scan Pool (ID: {ScanPoolId}) cannot be found", 
                message.ScanInstanceId, message.ScanPoolId, message.ScanInstanceId, message.ScanPoolId);
            // Returning here means the object is not republished when its load balancer cannot be
            // found.
            return;
        }
        
        // New try
        var objectReadyForScanEvent = new ObjectReadyForScanEvent
        {
            ObjectId = message.ObjectId,
            DownloadObjectInformation = message.DownloadObjectInformation,
            RetryCount = message.RetryCount,
            ScanPoolId = message.ScanPoolId,
            FailOverScanPoolId = message.FailOverScanPoolId,
            IsUsingFailOverPool = message.IsUsingFailOverPool,
            Passwords = message.Passwords,
            ObjectType = message.ObjectType,
            MessagePriority = message.MessagePriority,
            TenantId = message.TenantId
        };

        // The republished event copies every field from the incoming message, including RetryCount
        // and both pool ids, with none of them changed.
        await _eventBusService.PublishObjectReadyForScanEvent(objectReadyForScanEvent, cancellationToken);
    }
}
