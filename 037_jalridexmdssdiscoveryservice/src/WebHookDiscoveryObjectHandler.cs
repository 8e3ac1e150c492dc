/*
 * Handles a webhook object discovery event by resolving its services from a fresh DI scope and
 * loading the scan's discovery data. If the scan is neither cancelled nor failed, it marks the
 * scan running and forwards the event's discovery information as one discovery request. An event
 * of another mode, a disabled protocol type or missing discovery data ends handling with at most a
 * log entry. The request uses the event's own message priority, and the discovery information is
 * published as received.
 */
using Microsoft.Extensions.Logging;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;
using jalridex.mdss.eventbus.common;
using System.Text.Json;
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdss.core.infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace jalridex.mdss.discovery.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files")]
public partial class WebHookDiscoveryObjectHandler(IServiceScopeFactory serviceScopeFactory, IEventBusService eventBus, ILogger<WebHookDiscoveryObjectHandler> logger) : ObjectDiscoveryEventHandlerBase<WebHookDiscoveryObjectHandler>(eventBus, logger), IEventHandler<WebHookDiscoveryObjectEvent>
{
    /// <summary>
    /// Keeps the primary-constructor scope factory; a new scope is created for each handled event.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;
    

    public async Task Handle(WebHookDiscoveryObjectEvent eventMessage, CancellationToken cancellationToken = default)
    {
        // This check runs before the scope is created and outside the try below, so a token that
        // is already cancelled propagates to the caller.
        cancellationToken.ThrowIfCancellationRequested();

        using var scope = _serviceScopeFactory.CreateScope();
        var scopedProcessLogService = scope.ServiceProvider.GetRequiredService<IProcessLogService>();
        var discoveryDataProvider = scope.ServiceProvider.GetRequiredService<IDiscoveryDataProvider>();
        var traceService = scope.ServiceProvider.GetRequiredService<jalridex.mdss.optel.ITraceService>();
        using var tracer = traceService.StartActiveSpan("DiscoveryEventHandler");
        tracer.AddAttribute("Discovery_Type", "WebHook_Object_Discovery");

        scope.ServiceProvider.GetRequiredService<ITenantProvider>().SetTenantId(eventMessage.TenantId);

        // Only WebHookObject mode is handled; other modes return without logging.
        if (eventMessage.DiscoveryInformation.DiscoveryMode != DiscoveryMode.WebHookObject)
        {
            return;
        }

        if (!eventMessage.DiscoveryInformation.StorageProtocolType.IsEnabled())
        {
            LogProtocolTypeNotEnabled();
            return;
        }

        // Loaded by scan id; a null result ends handling with an error log.
        var discoveryData = await discoveryDataProvider.GetDiscoveryData(eventMessage.ScanId, cancellationToken);

        if (discoveryData == null)
        {
            LogDiscoveryDataInitializationFailed();
            return;
        }

        // A scan already cancelled or failed, in either its discovery or its scanning state, is
        // left untouched. A null ExecutionId is logged as N/A.
        if (discoveryData.Scan.DiscoveryState == DiscoveryState.Cancelled || discoveryData.Scan.ScanningState == ScanningState.Cancelled)
        {
            LogScanCancelled(discoveryData.Scan.Id, discoveryData.Scan.ExecutionId ?? "N/A");
            return;
        }

        if (discoveryData.Scan.DiscoveryState == DiscoveryState.Failed || discoveryData.Scan.ScanningState == ScanningState.Failed)
        {
            LogScanFailed(discoveryData.Scan.Id, discoveryData.Scan.ExecutionId ?? "N/A");
            return;
        }

        // As in the on-demand handler, a failure other than cancellation sets the scan that was set
        // running to failed.
        try
        {
            // The state is set to running first. The process status is then logged with an empty
            // action type, and last the unchanged DiscoveryInformation is published with the
            // event's priority and the WebHook label.
            await SetDiscoveryAndScanStateToRunning(discoveryData, eventMessage.TenantId, cancellationToken);
            await scopedProcessLogService.LogProcessStatus(discoveryData.Storage, discoveryData.Scan, ProcessActionType.Empty, cancellationToken);
            await PublishRequestDiscoveryEvent(discoveryData, eventMessage.DiscoveryInformation, eventMessage.MessagePriority, "WebHook", eventMessage.TenantId, cancellationToken);
            return;
        }
        catch (OperationCanceledException ex)
        {
            // A cancellation during these steps is only logged; the state set to running above is
            // not changed here.
            LogDiscoveryCancelled(ex);
            return;
        }
        catch (Exception ex)
        {
            await SetDiscoveryAndScanState(eventMessage.ScanId, eventMessage.TenantId, DiscoveryState.Failed, ScanningState.Failed, cancellationToken);
            LogDiscoveryFailed(ex);
            return;
        }
    }

    [LoggerMessage(Level = LogLevel.Error, Message = "Cannot start WebHook discovery because the required protocol type is not enabled")]
    partial void LogProtocolTypeNotEnabled();

    [LoggerMessage(Level = LogLevel.Error, Message = "DiscoveryData cannot be initialized when starting WebHook discovery")]
    partial void LogDiscoveryDataInitializationFailed();

    [LoggerMessage(Level = LogLevel.Information, Message = "Scan with ID {ScanId} and {ExecutionId} was already cancelled")]
    partial void LogScanCancelled(string scanId, string executionId);

    [LoggerMessage(Level = LogLevel.Information, Message = "Scan with ID {ScanId} and {ExecutionId} failed")]
    partial void LogScanFailed(string scanId, string executionId);

    [LoggerMessage(Level = LogLevel.Information, Message = "Webhook file discovery cancelled")]
    partial void LogDiscoveryCancelled(Exception ex);

    [LoggerMessage(Level = LogLevel.Error, Message = "Unable to start WebHook discovery")]
    partial void LogDiscoveryFailed(Exception ex);
}
