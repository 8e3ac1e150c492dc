/*
 * Starts discovery for real-time process scans whose handling type is Local, and can also reset
 * those scans' discovery state. A run goes DoJob → Execute → GetRtpByRealTimeHandlingType →
 * HandleRealTimeProcessScan. It fetches the enabled scans of the event-bus tenant and checks the
 * cached license flag. It then reads each scan's storage and publishes a start-discovery event for
 * any scan not already Started. ResetRealTimeScanStatus works per tenant: it publishes a
 * DiscoveryState of None for each Local scan, then clears that scan's execution keys from the hash
 * cache.
 */
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.job.dispatcher;

internal sealed class RtpPollingScanJob(IEventBusService eventBusService,
    IStartDiscoveryEventPublisher startDiscoveryEventPublisher,
    ICacheServiceFactory cacheServiceFactory, MediatR.IMediator mediator,
    ITenantProvider tenantProvider, IEventBusTenantProvider eventBusTenantProvider) : MultiTenantJob(mediator, tenantProvider), IRtpPollingScanJob
{
    private readonly IStartDiscoveryEventPublisher _startDiscoveryEventPublisher = startDiscoveryEventPublisher;
    private readonly ICacheServiceFactory _cacheServiceFactory = cacheServiceFactory;
    private readonly IEventBusService _eventBusService = eventBusService;
    private readonly MediatR.IMediator _mediator = mediator;
    private readonly IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider;

    /// <summary>
    /// The environment value counts seconds, so a setting of 30 gives a 30-second interval.
    /// </summary>
    protected override TimeSpan RunInterval => TimeSpan.FromSeconds(EnvironmentVariable.RtpPollingIntervalSeconds);

    protected override bool UseSemaphore => true;

    protected override string JobName => "RtpPollingScanJob";

    /// <summary>
    /// Cancellation is checked before the timing scope opens. The using block disposes the measure
    /// whether Execute finishes or throws.
    /// </summary>
    protected override async Task DoJob(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using (TimeMeasure.Start(GetJobTemplateLog()))
        {
            await Execute(cancellationToken);
        }
    }

    private async Task Execute(CancellationToken cancellationToken)
    {
        // ToList materialises the deferred result once, keeping only scans whose real-time config
        // is enabled.
        var enabledRtpScans = (await GetRtpByRealTimeHandlingType(RealTimeHandlingType.Local,
            _eventBusTenantProvider.TenantId, cancellationToken))
            .Where(o => o.ScanConfigDto.RealTimeScanConfig.IsEnabled)
            .ToList();
        
        if (enabledRtpScans.Count > 0)
        {
            await HandleRealTimeProcessScan(enabledRtpScans, cancellationToken);
        }
    }

    /// <summary>
    /// With multi-tenancy on, tenants are reset one after another, and a failed or empty tenant
    /// query resets none. Otherwise a single reset runs with an empty tenant id.
    /// </summary>
    public async Task ResetRealTimeScanStatus(CancellationToken cancellationToken = default)
    {
        if (EnvironmentVariable.MultiTenantEnabled)
        {
            var tenants = await _mediator.Send(new GetTenantsQueryRequest(), cancellationToken);
            if (tenants.Result != RestResponse.ResultType.Success || tenants.Tenants == null)
            {
                Log.Error("Failed to retrieve tenants for ResetRealTimeScanStatus.");
                return;
            }
            foreach (var tenant in tenants.Tenants)
            {
                await ResetRealTimeScanStatusForTenant(tenant.Id, cancellationToken);
            }
        }
        else
        {
            await ResetRealTimeScanStatusForTenant(string.Empty, cancellationToken);
        }
    }
    /// <summary>
    /// There is no IsEnabled filter here, so disabled Local scans are reset too. Each scan's state
    /// update is published before its cache entries are cleared.
    /// </summary>
    private async Task ResetRealTimeScanStatusForTenant(string tenantId, CancellationToken cancellationToken)
    {
        var rtpScans = (await GetRtpByRealTimeHandlingType(RealTimeHandlingType.Local, tenantId, cancellationToken)).ToList();
        foreach (var scan in rtpScans)
        {
            // State None with LogAudit off means the next poll no longer skips this scan as
            // Started.
            await _eventBusService.PublishUpdateScanRpcEvent(new UpdateScanEvent()
            {
                Scan = new UpdateScanDto
                {
                    ScanId = scan.Id,
                    DiscoveryState = DiscoveryState.None,
                    LogAudit = false,
                },
                UserInfo = new UserInfo
                {
                    UserId = "System",
                    UserName = "System",
                },
                TenantId = tenantId
            }, cancellationToken);
            await ClearCache(scan, cancellationToken);
        }
    }

    /// <summary>
    /// Every RealtimeProcess scan of the tenant is requested and then narrowed to the handling type
    /// in memory. A failed RPC or a null list is logged and yields an empty sequence, so callers
    /// loop zero times.
    /// </summary>
    private async Task<IEnumerable<ScanDto>> GetRtpByRealTimeHandlingType(RealTimeHandlingType realTimeHandlingType,
                                                                          string tenantId = "", CancellationToken cancellationToken = default)
    {
        var rtpScansResponse = await _eventBusService.PublishGetAllPaginatedScansRpcEvent(new GetScanEvent()
        {
            Filter = new GetScanEventFilter { ScanType = [ScanType.RealtimeProcess] },
            QueryToCall = GetScanQueryToCall.GetByEventFilter,
            TenantId = tenantId,
        }, cancellationToken);
        if (rtpScansResponse.Result != RpcResponse.ResultType.Success || rtpScansResponse.Scans == null)
        {
            Log.Error("Failed to retrieve scans with RealTimeHandlingType {RealTimeHandlingType}", realTimeHandlingType);
            return [];
        }

        return rtpScansResponse.Scans.Where(o => o.ScanConfigDto.RealTimeScanConfig.HandlingType == realTimeHandlingType);
    }

    private async Task HandleRealTimeProcessScan(IEnumerable<ScanDto> rtpEnabledScans,
                                                 CancellationToken cancellationToken)
    {
        // When the cached license flag is false, no scan in the batch starts.
        if (!await _cacheServiceFactory.CreateHashService().Get<bool>("MDSS-Cache-License-Validation-Status", cancellationToken))
        {
            Log.Warning("License is not valid. {ScanName} cannot start", "Real Time Process");
            return;
        }

        foreach (var realTimeScan in rtpEnabledScans)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // A failed storage lookup or an empty deserialisation skips only this scan. The
                // storage's protocol type feeds the discovery event below.
                var storageResponse = await _eventBusService.PublishRpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(
                    new StorageDbQueryEvent()
                    {
                        DbQueryType = StorageDbQueryType.GetById,
                        Content = JsonParser<GetStorageByIdRequest>.SerializeToElement(new GetStorageByIdRequest(realTimeScan.StorageId)),
                        TenantId = _eventBusTenantProvider.TenantId,
                    }, cancellationToken);
                var storage = JsonParser<NewStorage>.Deserialize(storageResponse.Content);
                
                if (storageResponse.Result != RpcResponse.ResultType.Success || storage == null)
                {
                    Log.Warning("Storage with ID {StorageId} not found", realTimeScan.StorageId);
                    continue;
                }

                // Any state other than Started, such as None after a reset, leads to a new
                // discovery.
                if (realTimeScan.DiscoveryState == DiscoveryState.Started)
                {
                    continue;
                }
                else
                {
                    Log.Information(
                        "Discovery for Real Time Scan ({RealtimeScanId}) with executionId {ExecutionId} is not running (state: {DiscoveryState}). Starting a new discovery process.",
                        realTimeScan.Id, realTimeScan.ExecutionId, realTimeScan.DiscoveryState);
                }

                // The protocol type is converted from the infrastructure enum to the discovery
                // enum, and partition and priority come from the scan.
                await _startDiscoveryEventPublisher.PublishStartDiscoveryEvent(realTimeScan.Id,
                    new jalridex.mdss.discovery.StorageDiscoveryInformation
                    {
                        StorageProtocolType = EnumParser.Convert<jalridex.mdss.discovery.StorageProtocolType, jalridex.mdss.core.infrastructure.StorageProtocolType>(storage.StorageType.ProtocolType),
                        ScanPartition = realTimeScan.ScanPartition,
                    }, realTimeScan.Priority, cancellationToken);

                Log.Information(
                    "Started discovery for Real Time Scan ({RealtimeScanId}) with executionId {ExecutionId} of storage ({StorageId})",
                    realTimeScan.Id, realTimeScan.ExecutionId, storage.Id);
            }
            catch (MissingDbRecordException ex)
            {
                // Only this exception is caught per scan, so the rest of the batch continues. Any
                // other exception ends the loop and the method.
                Log.Error(ex, "An error has occurred");
            }
        }
    }

    /// <summary>
    /// Keys matching the scan pattern are listed, and each non-blank one is removed from the hash
    /// named by that same pattern. Exceptions inside the try are logged and swallowed, an
    /// OperationCanceledException included, so the reset continues with the next scan.
    /// </summary>
    private async Task ClearCache(ScanDto scan, CancellationToken cancellationToken)
    {
        // This check sits outside the try, so an already-cancelled token does propagate.
        cancellationToken.ThrowIfCancellationRequested();

        var cacheHashService = _cacheServiceFactory.CreateHashService();

        try
        {
            await foreach (var key in cacheHashService.GetKeysByPattern(GetDiscoveryScanPattern(scan) ?? "", cancellationToken))
            {
                if (!string.IsNullOrWhiteSpace(key))
                {
                    await cacheHashService.RemoveHashCacheItem(GetDiscoveryScanPattern(scan), key, cancellationToken);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error has occurred during clearing cache");
        }
    }

    /// <summary>
    /// Id 42 and ExecutionId 7 give "Scan-42-ExecutionId-7".
    /// </summary>
    private static string GetDiscoveryScanPattern(ScanDto scan) => $"Scan-{scan.Id}-ExecutionId-{scan.ExecutionId}";
}
