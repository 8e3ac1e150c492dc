/*
 * Publishes event bus messages to RabbitMQ on one of three channels, chosen by message priority.
 * Handle declares the target exchange and queues the first time a queue name is seen. It then
 * publishes through a Polly retry policy whose hook redeclares a missing exchange or queue and
 * replaces closed channels. A final failure is logged and rethrown. CreateAsync opens the three
 * channels on one connection, and DisposeAsync closes and disposes them.
 */
using jalridex.mdcs.common;
using Polly;
using Polly.Contrib.WaitAndRetry;
using Polly.Retry;
using RabbitMQ.Client;
using RabbitMQ.Client.Exceptions;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.eventbus.common;

public sealed class PublishHandler : IAsyncDisposable
{
    /// <summary>
    /// Shared helper that tracks which queues are initialized, declares exchanges and queues, and
    /// opens replacement channels.
    /// </summary>
    private ChannelConfigurationHelper _channelConfigurationHelper;

    // We are publishing each message on its own channels in order to avoid
    // potential collisions or mixups between different message types.
    private IChannel _publishChannelLow;
    private IChannel _publishChannelMed;
    private IChannel _publishChannelHigh;

    public PublishHandler(
        ChannelConfigurationHelper channelConfigurationHelper,
        IChannel publishChannelLow,
        IChannel publishChannelMed,
        IChannel publishChannelHigh)
    {
        _channelConfigurationHelper = channelConfigurationHelper;
        _publishChannelLow = publishChannelLow;
        _publishChannelMed = publishChannelMed;
        _publishChannelHigh = publishChannelHigh;
    }

    /// <summary>
    /// Opens the three priority channels on the given connection; the returned handler owns them
    /// and closes them in DisposeAsync.
    /// </summary>
    internal static async Task<PublishHandler> CreateAsync(IConnection connection, ChannelConfigurationHelper channelConfigurationHelper)
    {
        var configurationHelper = channelConfigurationHelper;
        var publishChannelLow = await connection.CreateChannelAsync();
        var publishChannelMed = await connection.CreateChannelAsync();
        var publishChannelHigh = await connection.CreateChannelAsync();
        return new PublishHandler(configurationHelper, publishChannelLow, publishChannelMed, publishChannelHigh);
    }

    public async Task Handle<T>(T message, EventBusOptions options,
        CancellationToken cancellationToken = default) where T : EventBusInternalMessage
    {
        cancellationToken.ThrowIfCancellationRequested();

        // If the queue is still not initialized, declare it
        // so that we know that there's at least one queue waiting for our message
        if (!_channelConfigurationHelper.IsQueueInitialized(options.QueueName))
        {
            // The flag is set only after declaration succeeds, so a failed declaration is tried
            // again on the next publish.
            await _channelConfigurationHelper.DeclareExchangeAndQueues(options, bindQueue: true, cancellationToken: cancellationToken);
            _channelConfigurationHelper.SetQueueInitialized(options.QueueName, true);
        }

        // A fresh policy is built for each call, and the options travel in a RabbitMqContext so
        // the retry hook can redeclare the right exchange and queues.
        var retryPolicy = BuildRetryPolicy();

        try
        {
            await retryPolicy.ExecuteAsync(async (_, _) =>
                {
                    await TryPublish(message, options, cancellationToken);
                }, new RabbitMqContext { EventBusOptions = options }, cancellationToken);
        }
        catch (Exception exception)
        {
            // Reached when all retries are spent, on cancellation, or on an error the policy does
            // not handle; the event is logged by name before the exception propagates.
            var logInfo = message.GetLogInfo<T>();
            var errorMessage = "Event " + logInfo.Template + " failed to be sent";
            Log.Error(exception, errorMessage, logInfo.DataObjects);
            throw;
        }
    }

    private async Task TryPublish<T>(T message, EventBusOptions options,
        CancellationToken cancellationToken = default) where T : EventBusInternalMessage
    {
        cancellationToken.ThrowIfCancellationRequested();

        var messageTemplateLog = message.GetLogInfo<T>();

        // The channel is read again on every attempt, so a channel that the retry hook replaced is
        // used on the next try.
        var channel = GetChannelFromMessage(message);
        var body = EventBus.GetBodyFromMessage<T>(message);

        // Queue names matched by QueuesManagement publish with the plain routing key (empty if
        // null). All others get the priority appended, e.g. key orders with High priority routes
        // to orders_High.
        if (QueuesManagement.IsQueueNameMatching(options.QueueName)
            || QueuesManagement.IsQueueNameMatchingWildcard(options.QueueName))
        {
            await channel.BasicPublishAsync(exchange: options.Exchange,
                routingKey: options.RoutingKey ?? string.Empty, mandatory: true,
                body: body, cancellationToken: cancellationToken);
        }
        else
        {
            await channel.BasicPublishAsync(exchange: options.Exchange,
                routingKey: $"{options.RoutingKey}_{message.MessagePriority}",
                mandatory: true, body: body, cancellationToken: cancellationToken);

        }

        Log.Information($"Event {messageTemplateLog.Template} was sent", messageTemplateLog.DataObjects);
        await Task.CompletedTask;
    }

    private AsyncRetryPolicy BuildRetryPolicy()
    {
        // Five retries with exponential backoff from a one-minute base and a factor of 2, without
        // jitter, so the waits are about 1, 2, 4, 8 and 16 minutes.
        var retryInterval = TimeSpan.FromMinutes(1);
        const int retryMaxCount = 5;
        const double exponentialBase = 2.0;

        // Cancellation is excluded, so a cancelled publish fails at once instead of waiting
        // through the backoff.
        var policyBuilder = Policy.Handle<Exception>(
            exception => exception is not OperationCanceledException);

        var delays = Backoff.ExponentialBackoff(retryInterval, retryMaxCount, exponentialBase, false);

        return policyBuilder.WaitAndRetryAsync(
            delays,
            async (ex, span, retryAttempt, context) =>
            {
                // Reply code 404 means the broker found no such exchange or queue, so the hook
                // redeclares them from the context's options before the next attempt.
                if (ex is OperationInterruptedException { ShutdownReason.ReplyCode: 404 })
                {
                    Log.Error(ex, "({LibraryName}) Exchange or Queue does not exist", LoggerName.MdssEventBus);

                    if (context is RabbitMqContext rabbitMqContext)
                    {
                        await _channelConfigurationHelper.DeclareExchangeAndQueues(
                            rabbitMqContext.EventBusOptions, bindQueue: true);
                    }
                }

                // A channel the broker closed (the 404 above closes it) is replaced, so the next
                // attempt and later publishes of that priority do not reuse it.
                if (_publishChannelLow.IsClosed) _publishChannelLow = await _channelConfigurationHelper.CreateChannelAsync();
                if (_publishChannelMed.IsClosed) _publishChannelMed = await _channelConfigurationHelper.CreateChannelAsync();
                if (_publishChannelHigh.IsClosed) _publishChannelHigh = await _channelConfigurationHelper.CreateChannelAsync();

                // The warning carries the attempt number and the wait in seconds; for example,
                // attempt 2 logs 120 seconds.
                Log.Warning(ex, "{MethodName} has timed out. Retry {Attempt}, waiting {Seconds} seconds",
                    nameof(PublishHandler), retryAttempt, span.TotalSeconds);
            });
    }

    private IChannel GetChannelFromMessage(EventBusInternalMessage message)
    {
        // Medium and High each get their own channel; Low and any other value use the low channel.
        return message.MessagePriority switch
        {
            MessagePriority.Medium => _publishChannelMed,
            MessagePriority.High => _publishChannelHigh,
            _ => _publishChannelLow,
        };
    }

    /// <summary>
    /// Hands fanout queue setup to the shared helper.
    /// </summary>
    internal Task InitializeFanoutQueue(EventBusOptions options, CancellationToken cancellationToken = default)
    {
        return _channelConfigurationHelper.InitializeFanoutQueue(options, cancellationToken);
    }

    public async ValueTask DisposeAsync()
    {
        await _publishChannelLow.CloseAsync();
        await _publishChannelMed.CloseAsync();
        await _publishChannelHigh.CloseAsync();

        _publishChannelLow.Dispose();
        _publishChannelMed.Dispose();
        _publishChannelHigh.Dispose();
    }
}
