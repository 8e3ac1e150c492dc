/*
 * Sends request/reply messages over RabbitMQ and waits for the matching reply. A message's
 * priority picks one of three channels, each with its own broker-named reply queue that
 * CreateAsync declares. Handle declares the target queue once and then runs each attempt through a
 * two-layer Polly retry. Each attempt opens a consumer on the reply queue, publishes with a fresh
 * correlation id, and waits for the reply, the RpcTimeout or the caller's cancellation. Replies
 * reach the waiting call through the shared _responseQueue dictionary, which
 * Consumer_ReceivedAsync completes; send failures and timeouts come back as a communication-error
 * response rather than as an exception.
 */
using jalridex.mdcs.common;
using Polly;
using Polly.Contrib.WaitAndRetry;
using Polly.Retry;
using Polly.Wrap;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using Serilog;
using System.Collections.Concurrent;
using System.Globalization;

namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Owns its three channels: DisposeAsync closes and disposes whichever channel each priority holds
/// at that moment, including replacements made after the broker closed one.
/// </summary>
public sealed class PublishRpcHandler : IAsyncDisposable
{
    private ChannelConfigurationHelper _queueHelper;
    private IChannel _rpcPublishChannelLow;
    private IChannel _rpcPublishChannelMed;
    private IChannel _rpcPublishChannelHigh;
    /// <summary>
    /// Pending requests keyed by correlation id. CallAsync adds an entry, and the consumer
    /// callback, a timeout or the caller's cancellation removes it. The completed value is the raw
    /// reply body as a byte array.
    /// </summary>
    private readonly ConcurrentDictionary<string, TaskCompletionSource<object>> _responseQueue;
    
    /// <summary>
    /// Broker-generated names from CreateAsync; each is the ReplyTo for requests of its priority
    /// and the queue consumed on that priority's channel.
    /// </summary>
    private string _replyQueueNameLow;
    private string _replyQueueNameMed;
    private string _replyQueueNameHigh;

    /// <summary>
    /// Stores the channels and reply queue names as given; CreateAsync is the path that creates the
    /// channels and declares the reply queues before calling this.
    /// </summary>
    public PublishRpcHandler(ChannelConfigurationHelper channelConfigurationHelper, IChannel rpcPublishChannelLow, IChannel rpcPublishChannelMed, IChannel rpcPublishChannelHigh, string replyQueueNameLow, string replyQueueNameMed, string replyQueueNameHigh)
    {
        _queueHelper = channelConfigurationHelper;
        _rpcPublishChannelLow = rpcPublishChannelLow;
        _rpcPublishChannelMed = rpcPublishChannelMed;
        _rpcPublishChannelHigh = rpcPublishChannelHigh;
        _replyQueueNameLow = replyQueueNameLow;
        _replyQueueNameMed = replyQueueNameMed;
        _replyQueueNameHigh = replyQueueNameHigh;

        _responseQueue = new();
    }

    /// <summary>
    /// Opens three channels on the given connection, one per priority, and hands them with their
    /// reply queue names to the constructor.
    /// </summary>
    internal static async Task<PublishRpcHandler> CreateAsync(IConnection connection, ChannelConfigurationHelper channelConfigurationHelper)
    {
        IChannel rpcPublishChannelLow = await connection.CreateChannelAsync();
        IChannel rpcPublishChannelMed = await connection.CreateChannelAsync();
        IChannel rpcPublishChannelHigh = await connection.CreateChannelAsync();
        // An empty name makes the broker generate a unique name. The queue is exclusive, so it
        // belongs to this connection and goes away with it; not auto-deleted, since each call
        // cancels its consumer and the queue must outlive it. There is one reply queue per
        // priority channel.
        QueueDeclareOk replyQueueDeclareLow = await rpcPublishChannelLow.QueueDeclareAsync(queue: string.Empty, exclusive: true, autoDelete: false);
        QueueDeclareOk replyQueueDeclareMed = await rpcPublishChannelMed.QueueDeclareAsync(queue: string.Empty, exclusive: true, autoDelete: false);
        QueueDeclareOk replyQueueDeclareHigh = await rpcPublishChannelHigh.QueueDeclareAsync(queue: string.Empty, exclusive: true, autoDelete: false);

        return new PublishRpcHandler(
            channelConfigurationHelper,
            rpcPublishChannelLow,
            rpcPublishChannelMed,
            rpcPublishChannelHigh,
            replyQueueDeclareLow.QueueName,
            replyQueueDeclareMed.QueueName,
            replyQueueDeclareHigh.QueueName);
    }

    /// <summary>
    /// Publish a message to a specified exchange and queue, with a specified routing key and expected response message type.
    /// </summary>
    /// <param name="message">The message</param>
    /// <param name="options">The <c ref="EventBusOptions">EventBusOptions</c></param>
    public async Task<TResponse> Handle<T, TResponse>(T message, EventBusOptions options, CancellationToken cancellationToken = default) where T : EventBusInternalMessage where TResponse : RpcResponse, new()
    {
        cancellationToken.ThrowIfCancellationRequested();

        // On the first request for a queue name, declares and binds the exchange and queue, then
        // marks the name so later requests skip the declaration.
        if (!_queueHelper.IsQueueInitialized(options.QueueName))
        {
            await _queueHelper.DeclareExchangeAndQueues(options, bindQueue: true, cancellationToken: cancellationToken);
            _queueHelper.SetQueueInitialized(options.QueueName, isInitialized: true);
        }

        TemplateLog messageTemplateLog = message.GetLogInfo();

        AsyncPolicyWrap<TResponse> combinedPolicy = BuildRetryPolicy<TResponse>();

        // Every attempt, retries included, goes through InternalRpcRequest, which opens a new
        // consumer and publishes with a new correlation id, so a late reply to an earlier attempt
        // does not match the current one.
        TResponse response = await combinedPolicy.ExecuteAsync(() => InternalRpcRequest<T, TResponse>(message, options, cancellationToken));

        // Reached when the inner retries are used up and the last attempt still ended in a send
        // failure or timeout; the error response is still returned to the caller.
        if (response.Result == RpcResponse.ResultType.InternalError && string.Equals(response.ResponseKey, UiLocalizationKey.FailedToCommunicateWithDestinationService, StringComparison.Ordinal))
        {
            Log.Error($"Failed to get RpcEvent response {messageTemplateLog.Template} after timeout {options.RpcTimeout}", messageTemplateLog.DataObjects);
        }

        return response;
    }

    private static AsyncPolicyWrap<TResponse> BuildRetryPolicy<TResponse>() where TResponse : RpcResponse, new()
    {
        // Timeout policy.
        IEnumerable<TimeSpan> timeSpans = Backoff.ExponentialBackoff(TimeSpan.FromSeconds(10), retryCount: 3, factor: 2.0);
        // With ExponentialBackoff's default fastFirst of false, each delay doubles from the base:
        // the delays above are 10, 20 and 40 seconds, and these are 1, 2, 4, 8 and 16 minutes.
        IEnumerable<TimeSpan> timeOutPolicy = Backoff.ExponentialBackoff(TimeSpan.FromMinutes(1), retryCount: 5, factor: 2.0);
        // The outer policy retries any exception except OperationCanceledException, so caller
        // cancellation raised in CallAsync passes straight through instead of being retried; each
        // outer retry reruns the whole inner policy.
        AsyncRetryPolicy timeOutRetry = Polly.Policy.Handle<Exception>(o => o is not OperationCanceledException).WaitAndRetryAsync(timeOutPolicy, (ex, span, retryAttempt, _) =>
        {
            Log.Warning(ex, "{MethodName} has timed out. Retry {Attempt}, waiting {Seconds} seconds", nameof(PublishRpcHandler), retryAttempt, span.TotalSeconds);
        });

        // Int server error policy. if we get internal server of our destination service we want to try a couple of times. At the end we must return the error.
        AsyncRetryPolicy<TResponse> internalErrorResponseRetry = Polly.Policy<TResponse>
            .HandleResult(response => response != null && response.Result == RpcResponse.ResultType.InternalError && string.Equals(response.ResponseKey, UiLocalizationKey.FailedToCommunicateWithDestinationService))
            .WaitAndRetryAsync(timeSpans, (_, span, retryAttempt, _) =>
            {
                Log.Warning("{MethodName} has failed ({Error}). Retry {Attempt}, waiting {Seconds} seconds", nameof(PublishRpcHandler), RpcResponse.ResultType.InternalError, retryAttempt, span.TotalSeconds);
            });

        // timeOutRetry wraps the result retry. The inner one retries a communication-error
        // response three times (four attempts) and then returns it, which the outer one does not
        // treat as a failure. Only thrown exceptions reach the outer policy, allowing up to six
        // runs of the inner one.
        AsyncPolicyWrap<TResponse> combinedPolicy = timeOutRetry.WrapAsync(internalErrorResponseRetry);
        return combinedPolicy;
    }

    private async Task<TResponse> InternalRpcRequest<T, TResponse>(T message, EventBusOptions options, CancellationToken cancellationToken = default) where T : EventBusInternalMessage where TResponse : RpcResponse, new()
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A channel the broker closed (a request to a missing exchange closes it with a 404) is
        // replaced, so this attempt and later requests of that priority do not reuse it.
        if (_rpcPublishChannelLow.IsClosed) _rpcPublishChannelLow = await _queueHelper.CreateChannelAsync();
        if (_rpcPublishChannelMed.IsClosed) _rpcPublishChannelMed = await _queueHelper.CreateChannelAsync();
        if (_rpcPublishChannelHigh.IsClosed) _rpcPublishChannelHigh = await _queueHelper.CreateChannelAsync();

        // The channel and the reply queue are both picked by the message priority, so the consumer
        // listens on the queue declared for that channel.
        IChannel rpcPublishChannel = GetChannelFromMessage(message);
        // A fresh consumer per attempt, cancelled by its tag once the attempt ends. The callback
        // is a shared instance method, so whichever consumer receives a reply completes the
        // matching pending request.
        var consumer = new AsyncEventingBasicConsumer(channel: rpcPublishChannel);
        consumer.ReceivedAsync += Consumer_ReceivedAsync;

        // With autoAck the broker counts each reply as handled once delivered; a reply whose
        // correlation id is unknown or already removed is dropped.
        var consumerTag = await rpcPublishChannel.BasicConsumeAsync(queue: GetReplyQueueNameFromMessage(message), autoAck: true, consumer: consumer);
        TResponse reply = await CallAsync<T, TResponse>(message, consumer, consumerTag, options, cancellationToken);

        return reply;
    }

    private Task Consumer_ReceivedAsync(object sender, BasicDeliverEventArgs ea)
    {
        // Replies without a correlation id, or whose request already timed out or was cancelled,
        // are ignored. TryRemove lets only one delivery complete a given request.
        if (ea.BasicProperties.CorrelationId != null && _responseQueue.TryRemove(ea.BasicProperties.CorrelationId, out TaskCompletionSource<object>? tcs))
        {
            // The body is copied into a new array so the result does not depend on the delivery's
            // buffer after this handler returns.
            bool isSuccessfulSetResult = tcs.TrySetResult(ea.Body.ToArray());

            if (!isSuccessfulSetResult)
            {
                Log.Error("Cannot set RPC result");
            }
        }

        return Task.CompletedTask;
    }

    // Must return TResponse, cannot be null.
    private async Task<TResponse> CallAsync<T, TResponse>(T message, AsyncEventingBasicConsumer consumer, string consumerTag, EventBusOptions options, CancellationToken cancellationToken = default) where T : EventBusInternalMessage where TResponse : RpcResponse, new()
    {
        string correlationId = Guid.NewGuid().ToString();
        // Continuations run asynchronously so the waiting call does not resume inside the consumer
        // callback that sets the result.
        var tcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
        TemplateLog messageTemplateLog = message.GetLogInfo();
        IChannel rpcPublishChannel = GetChannelFromMessage(message);
        string replyQueueName = GetReplyQueueNameFromMessage(message);

        string? operationMessage;
        // Registered before publishing so a reply that arrives before the wait starts still finds
        // its entry.
        _responseQueue[correlationId] = tcs;

        // Expiration is the per-message TTL in milliseconds as an invariant-culture string; a 30
        // second RpcTimeout gives "30000", so a request left unconsumed that long expires in the
        // broker.
        var properties = new BasicProperties
        {
            CorrelationId = correlationId,
            ReplyTo = replyQueueName,
            Expiration = options.RpcTimeout.TotalMilliseconds.ToString(CultureInfo.InvariantCulture),
        };

        try
        {
            ReadOnlyMemory<byte> body = EventBus.GetBodyFromMessage(message);

            // For queue names that QueuesManagement recognizes, the routing key is used as given
            // (empty if null); otherwise the priority name is appended, so RoutingKey "orders"
            // with High priority becomes "orders_High".
            if (QueuesManagement.IsQueueNameMatching(options.QueueName) || QueuesManagement.IsQueueNameMatchingWildcard(options.QueueName))
            {
                await rpcPublishChannel.BasicPublishAsync(exchange: options.Exchange, routingKey: options.RoutingKey ?? String.Empty, mandatory: false, basicProperties: properties, body, cancellationToken);
            }
            else
            {
                await rpcPublishChannel.BasicPublishAsync(exchange: options.Exchange, routingKey: $"{options.RoutingKey}_{message.MessagePriority}", mandatory: false, basicProperties: properties, body, cancellationToken);
            }

            operationMessage = $"RpcEvent request {messageTemplateLog.Template} was sent";
            Log.Information(operationMessage, messageTemplateLog.DataObjects);
        }
        catch (Exception ex)
        {
            operationMessage = $"RpcEvent {messageTemplateLog.Template} failed to be sent";
            Log.Error(ex, operationMessage, messageTemplateLog.DataObjects);
            // A send failure becomes the same communication-error response as a timeout, so the
            // inner retry policy retries it.
            return CommunicationErrorRpcResponse<TResponse>();
        }

        // Caller cancellation removes the pending entry even while the wait below is still
        // running, so a late reply is ignored.
        _ = cancellationToken.Register(() => _responseQueue.TryRemove(correlationId, out _));

        using CancellationTokenSource timeoutCts = new CancellationTokenSource(options.RpcTimeout);
        using CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token, cancellationToken);

        // The infinite delay ends only when the timeout or the caller's token fires. WhenAny
        // returns the cancelled delay task without throwing, and the check after this block tells
        // the caller's cancellation apart from a timeout.
        if (await Task.WhenAny(tcs.Task, Task.Delay(Timeout.Infinite, linkedCts.Token)) == tcs.Task)
        {
            operationMessage = $"RpcEvent response {messageTemplateLog.Template} was received";
            Log.Information(operationMessage, messageTemplateLog.DataObjects);
            await TryToCancelRpcRequest(rpcPublishChannel, consumerTag, options);
            consumer.ReceivedAsync -= Consumer_ReceivedAsync;
            // The cast holds because Consumer_ReceivedAsync is the only place that sets a result,
            // and it always sets a byte array.
            ReadOnlySpan<byte> responseBytes = (byte[])await tcs.Task;
            return EventBus.GetMessageFromBody<TResponse>(responseBytes);
        }

        if (cancellationToken.IsCancellationRequested)
        {
            // The caller's token is not passed here, since it is already cancelled and would stop
            // the consumer cancel at once.
            await TryToCancelRpcRequest(rpcPublishChannel, consumerTag, options);
            consumer.ReceivedAsync -= Consumer_ReceivedAsync;
            throw new OperationCanceledException("RpcEvent request was cancelled");
        }
        else
        {
            // Removed on timeout so a reply that arrives later is dropped instead of completing an
            // abandoned request.
            _responseQueue.TryRemove(correlationId, out TaskCompletionSource<object>? _);
            operationMessage = $"RpcEvent request {messageTemplateLog.Template} cannot connect to the the subscriber. Timeout occured.";
            Log.Warning(operationMessage, messageTemplateLog.DataObjects);
            await TryToCancelRpcRequest(rpcPublishChannel, consumerTag, options, cancellationToken);
            consumer.ReceivedAsync -= Consumer_ReceivedAsync;
            return CommunicationErrorRpcResponse<TResponse>();
        }
    }

    /// <summary>
    /// Builds the response used for both send failures and timeouts; its Result and ResponseKey are
    /// the values that the inner retry policy and Handle check for.
    /// </summary>
    private static TResponse CommunicationErrorRpcResponse<TResponse>() where TResponse : RpcResponse, new()
    {
        TResponse response = new TResponse
        {
            Result = RpcResponse.ResultType.InternalError,
            ResponseKey = UiLocalizationKey.FailedToCommunicateWithDestinationService,
            ResponseMessage = UiLocalizationMessage.FailedToCommunicateWithDestinationService,
        };
        return response;
    }

    /// <summary>
    /// Cancels the per-attempt consumer and waits for the broker to confirm, bounded by RpcTimeout
    /// and the optional token. Only a cancelled or timed-out wait is caught and logged; other
    /// exceptions reach the caller and, through it, the retry policy.
    /// </summary>
    private static async Task TryToCancelRpcRequest(IChannel channel, string consumerTag, EventBusOptions options, CancellationToken cancellationToken = default)
    {
        using CancellationTokenSource cancelRpcCts = new(options.RpcTimeout);
        using CancellationTokenSource linkedCtsFromTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancelRpcCts.Token, cancellationToken);

        try
        {
            await channel.BasicCancelAsync(consumerTag, noWait: false, cancellationToken: linkedCtsFromTimeout.Token);
        }
        catch (OperationCanceledException ex)
        {
            Log.Error(ex, "Failed to cancel consumer RPC request. Timeout occured.");
        }
    }

    /// <summary>
    /// Medium and High map to their own channels; Low and any other value use the low channel.
    /// GetReplyQueueNameFromMessage keeps the same mapping so a request and its reply queue share a
    /// priority.
    /// </summary>
    private IChannel GetChannelFromMessage(EventBusInternalMessage message)
    {
        return message.MessagePriority switch
        {
            MessagePriority.Medium => _rpcPublishChannelMed,
            MessagePriority.High => _rpcPublishChannelHigh,
            _ => _rpcPublishChannelLow
        };
    }

    private string GetReplyQueueNameFromMessage(EventBusInternalMessage message)
    {
        return message.MessagePriority switch
        {
            MessagePriority.Medium => _replyQueueNameMed,
            MessagePriority.High => _replyQueueNameHigh,
            _ => _replyQueueNameLow
        };
    }

    /// <summary>
    /// Closes all three channels before disposing them; these are the current channels, which may
    /// be replacements made by InternalRpcRequest.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await _rpcPublishChannelLow.CloseAsync();
        await _rpcPublishChannelMed.CloseAsync();
        await _rpcPublishChannelHigh.CloseAsync();
        _rpcPublishChannelLow.Dispose();
        _rpcPublishChannelMed.Dispose();
        _rpcPublishChannelHigh.Dispose();
    }
}
