/*
 * Holds consumer helpers for three priority channels: they pick a channel by priority, resize or
 * rebuild each registered queue's consumers, settle failed deliveries and close the channels. Each
 * registration carries a priority, a queue name, a list of consumer tags, and a factory that
 * starts a consumer on a given channel and returns its tag. The tag list records which consumers
 * are live, so each cancel removes a tag and each factory call adds one. For each registration,
 * the channel selector is called once, and its result is used both to create and to cancel that
 * registration's consumers.
 */
using jalridex.mdcs.common;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using System.Collections.Concurrent;

namespace jalridex.mdss.eventbus.common;

internal static class ConsumerScalingHelper
{
    internal const int MediumPriorityMultiplier = 3;
    internal const int HighPriorityMultiplier = 6;

    /// <summary>
    /// A priority other than Low, Medium or High throws ArgumentOutOfRangeException.
    /// </summary>
    internal static IChannel GetChannelFromPriority(MessagePriority priority, IChannel channelLow, IChannel channelMed, IChannel channelHigh)
    {
        return priority switch
        {
            MessagePriority.Medium  => channelMed,
            MessagePriority.High    => channelHigh,
            MessagePriority.Low     => channelLow,
            _                       => throw new ArgumentOutOfRangeException(nameof(priority))
        };
    }

    internal static async Task ScaleConsumers(
        ConcurrentDictionary<string, ConsumerRegistration> registry,
        Func<MessagePriority, int> desiredCountForPriority,
        Func<MessagePriority, IChannel> channelSelector,
        string consumerKindLabel,
        CancellationToken cancellationToken)
    {
        foreach (var (_, registration) in registry)
        {
            var desiredCount = desiredCountForPriority(registration.Priority);
            var currentCount = registration.ConsumerTags.Count;
            var channel      = channelSelector(registration.Priority);

            // Example: desired 4 and current 1 calls the factory three times; desired 1 and
            // current 4 cancels the three newest tags; equal counts do nothing and log nothing.
            if (desiredCount > currentCount)
            {
                for (var i = 0; i < desiredCount - currentCount; i++)
                {
                    // A tag is recorded only once its consumer exists; if the factory throws, the
                    // tags added so far stay and the remaining registrations are not visited.
                    var newTag = await registration.ConsumerFactory(channel, cancellationToken);
                    registration.ConsumerTags.Add(newTag);
                }
                Serilog.Log.Information("({LibraryName}) Scaled up {Kind} consumers for {Queue}: {Old} -> {New}",
                    LoggerName.EventBusProcessor, consumerKindLabel, registration.QueueName, currentCount, desiredCount);
            }
            else if (desiredCount < currentCount)
            {
                for (var i = 0; i < currentCount - desiredCount; i++)
                {
                    // Working from the end of the list means the most recently added consumers are
                    // cancelled first.
                    var lastIdx    = registration.ConsumerTags.Count - 1;
                    var lastTag    = registration.ConsumerTags[lastIdx];
                    await channel.BasicCancelAsync(lastTag, false, cancellationToken);
                    registration.ConsumerTags.RemoveAt(lastIdx);
                }
                Serilog.Log.Information("({LibraryName}) Scaled down {Kind} consumers for {Queue}: {Old} -> {New}",
                    LoggerName.EventBusProcessor, consumerKindLabel, registration.QueueName, currentCount, desiredCount);
            }
        }
    }

    /// <summary>
    /// Cancels a registration's consumers and re-registers the same count on the same
    /// channel.
    /// </summary>
    internal static async Task CancelAndRecreateConsumers(
        ConcurrentDictionary<string, ConsumerRegistration> registry,
        Func<MessagePriority, IChannel> channelSelector,
        string consumerKindLabel,
        ushort newPrefetchCount,
        CancellationToken cancellationToken)
    {
        foreach (var (_, registration) in registry)
        {
            var channel = channelSelector(registration.Priority);
            var consumerCount = registration.ConsumerTags.Count;
            // Walking backwards keeps RemoveAt(i) from shifting a tag that has not been cancelled
            // yet; consumerCount is read beforehand, so the same number is recreated.
            for (var i = consumerCount - 1; i >= 0; i--)
            {
                await channel.BasicCancelAsync(registration.ConsumerTags[i], false, cancellationToken);
                registration.ConsumerTags.RemoveAt(i);
            }
            for (var i = 0; i < consumerCount; i++)
            {
                var newTag = await registration.ConsumerFactory(channel, cancellationToken);
                registration.ConsumerTags.Add(newTag);
            }
            // newPrefetchCount is only logged; this method changes no channel setting itself.
            Serilog.Log.Information("({LibraryName}) Recreated {Count} {Kind} consumers for {Queue} with new prefetch {Prefetch}",
                LoggerName.EventBusProcessor, consumerCount, consumerKindLabel, registration.QueueName, newPrefetchCount);
        }
    }

    internal static Task OnChannelShutdown(object? sender, ShutdownEventArgs e, string channelLabel)
    {
        // A close the program itself started (its bus is disposed on stop) is expected.
        if (e.Initiator == ShutdownInitiator.Application)
            return Task.CompletedTask;

        // Any shutdown not started by the application, for example by the broker or by the client
        // library, is logged as fatal and ends the process with exit code 1; Environment.Exit does
        // not return.
        Serilog.Log.Fatal(e.Exception,
            "({LibraryName}) RabbitMq {ChannelLabel} has been closed unexpectedly (ReplyCode: {ReplyCode}, ReplyText: {ReplyText}).",
            LoggerName.EventBusProcessor, channelLabel, e.ReplyCode, e.ReplyText);
        Environment.Exit(1);
        return Task.CompletedTask;
    }

    internal static async Task DiscardEvent(Exception ex, BasicDeliverEventArgs ea, IChannel channel, string eventKind, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        Serilog.Log.Error(ex, "({LibraryName}) An error has occurred when {EventKind} with routingKey {RoutingKey} was processed. Event will be discarded",
            LoggerName.EventBusProcessor, eventKind, ea.RoutingKey);

        // Rejects only this delivery without requeueing it, so the broker drops it, or
        // dead-letters it if the queue is set up for that.
        await channel.BasicNackAsync(ea.DeliveryTag, multiple: false, requeue: false, cancellationToken);
    }

    internal static async Task RequeueEvent(Exception ex, BasicDeliverEventArgs ea, IChannel channel, string eventKind, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        Serilog.Log.Warning(ex, "({LibraryName}) Requeue {EventKind} with routingKey {RoutingKey}.",
            LoggerName.EventBusProcessor, eventKind, ea.RoutingKey);

        // Returns only this delivery to its queue, where it can be delivered again.
        await channel.BasicNackAsync(ea.DeliveryTag, multiple: false, requeue: true, cancellationToken);
    }

    internal static async ValueTask DisposeChannels(IChannel channelLow, IChannel channelMed, IChannel channelHigh)
    {
        // All three channels are closed before any is disposed; if one close throws, the channels
        // after it are neither closed nor disposed.
        await channelLow.CloseAsync();
        await channelMed.CloseAsync();
        await channelHigh.CloseAsync();

        channelLow.Dispose();
        channelMed.Dispose();
        channelHigh.Dispose();
    }
}
