using System.Text.Json;
using jalridex.mdcs.microsoft;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.Hosting;
using Microsoft.Graph.Sites.Item.Lists.Item.Items.Delta;
using Microsoft.Kiota.Abstractions.Serialization;
using Serilog;

namespace jalridex.mdss.discovery.onedrive.service;

/// <summary>
/// Answers the central discovery's ProcessDeltaChangesRpcEvent, which 037 sends for each Graph change notification of an
/// event-based real-time scan (012's GraphSubscriptionJob made the subscription and the document library's first delta
/// link): reads the changed items from the delta link, page by page, with the account's app credentials and returns them
/// with the next delta link.
/// </summary>
internal sealed class DeltaChangesHandler(EventBusService eventBusService, IGraphServiceClientFactory graphServiceClientFactory) : IHostedService
{
    public Task StartAsync(CancellationToken cancellationToken) =>
        eventBusService.SubscribeToProcessDeltaChangesRpcEvent(ProcessDeltaChanges, cancellationToken);

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    private async Task<ProcessDeltaChangesRpcResponse> ProcessDeltaChanges(ProcessDeltaChangesRpcEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            var requestAdapter = graphServiceClientFactory.Create(message.AccountCredentials).RequestAdapter;
            var items = new List<JsonElement>();
            for (var link = message.DeltaLink; !string.IsNullOrWhiteSpace(link);)
            {
                var page = await new DeltaRequestBuilder(link, requestAdapter).GetAsDeltaGetResponseAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
                foreach (var item in page?.Value ?? [])
                {
                    items.Add(JsonDocument.Parse(await KiotaJsonSerializer.SerializeAsStringAsync(item, false, cancellationToken).ConfigureAwait(false)).RootElement);
                }

                if (!string.IsNullOrWhiteSpace(page?.OdataDeltaLink))
                {
                    return new ProcessDeltaChangesRpcResponse { Result = RpcResponse.ResultType.Success, NewDeltaLink = page.OdataDeltaLink, Items = items };
                }

                link = page?.OdataNextLink;
            }

            Log.Error("The Graph changes of subscription {SubscriptionId} ended without a delta link", message.SubscriptionId);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Log.Error(e, "Unable to read the Graph changes of subscription {SubscriptionId} (site {SiteId}, list {ListId})",
                message.SubscriptionId, message.SiteId, message.ListId);
        }

        return new ProcessDeltaChangesRpcResponse { Result = RpcResponse.ResultType.Error, ResponseMessage = "Unable to read the Graph changes" };
    }
}
