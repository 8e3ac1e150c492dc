/*
 * Wraps one RabbitMQ connection to offer one-way publish, subscribe, and request-reply calls, all
 * exchanging Newtonsoft JSON encoded as UTF-8 bytes. Each publishing call opens its own
 * short-lived channel. Both subscribe methods share the single consumer channel opened in the
 * constructor, so its prefetch limit covers every subscription, and acks must go back on that same
 * channel. Every call first declares the queue and exchange from its EventBusOptions, and the
 * subscribe methods then bind the two before consuming.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using jalridex.mdcs.common;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace jalridex.mdcs.eventbus
{
    public sealed class EventBus : IEventBus
    {
        // Timeout for waiting for RPC response
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(90);

        private readonly IConnection _connection;

        private readonly IChannel _consumerChannel;

        /// <summary>
        /// Channel creation and the QoS call are waited on synchronously. A prefetch size of 0 sets
        /// no byte limit, and global false applies prefetchCount to each consumer on the channel
        /// rather than to the channel as a whole.
        /// </summary>
        internal EventBus(IConnection connection, ushort prefetchCount)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            _consumerChannel = _connection.CreateChannelAsync().GetAwaiter().GetResult();

            //Set How Many Message Would Be Read And Delivered From Queue Before Next Incoming From Producer.
            //https://www.codemag.com/article/1811062/What%E2%80%99s-New-in-RabbitMQ
            _consumerChannel.BasicQosAsync(0, prefetchCount, false).GetAwaiter().GetResult();
            ServiceLogger.Log(LoggerName.MDCSWebService,
                $"RabbitMq Prefetch: {prefetchCount}");
        }

        /// <summary>
        /// Publishes a message to the message queue and waits for a response
        /// </summary>
        /// <param name="message"></param>
        /// <param name="options"></param>
        /// <param name="cancellationToken"></param>
        /// <typeparam name="TResponse">The type of the response message</typeparam>
        /// <returns>The response from the service for the message</returns>
        public async Task<TResponse> PublishRpc<TResponse>(EventBusInternalMessage message, EventBusOptions options,
            CancellationToken cancellationToken = default)
            where TResponse : RpcResponse, new()
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A separate channel per request keeps its temporary reply queue and consumer apart
            // from other calls; await using disposes it after the finally block has run.
            await using var channel = await _connection.CreateChannelAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
            await SetChannelOptions(options, channel).ConfigureAwait(false);

            var respQueue = new BlockingCollection<ReadOnlyMemory<byte>>();
            try
            {
                // A declare with no arguments creates a broker-named, exclusive, auto-delete queue
                // that is used only for this request's reply.
                var replyQueueName = (await channel.QueueDeclareAsync(cancellationToken: cancellationToken).ConfigureAwait(false)).QueueName;
                var consumer = new AsyncEventingBasicConsumer(channel);

                // A fresh GUID per call lets the handler below ignore any delivery that is not the
                // answer to this request.
                var correlationId = Guid.NewGuid().ToString();
                var properties = new BasicProperties();
                properties.CorrelationId = correlationId;
                properties.ReplyTo = replyQueueName;

                consumer.ReceivedAsync += (_, ea) =>
                {
                    if (!string.Equals(ea.BasicProperties.CorrelationId, correlationId)) return Task.CompletedTask;

                    // ToArray copies the body out of the delivery so the waiting caller reads
                    // stable bytes; the add waits up to the same 90 seconds and only logs if it
                    // fails.
                    if (!respQueue.TryAdd(ea.Body.ToArray(), Timeout))
                        ServiceLogger.LogError(LoggerName.MDCSWebService,
                            $"Failed to add response to response queue (correlationId: {correlationId} replyQueue: {replyQueueName})");
                    return Task.CompletedTask;
                };

                var body = GetBodyFromMessage(message);

                // Mandatory is false, so a request that the exchange cannot route is dropped by
                // the broker and the caller gets only the timeout response. Publishing before
                // consuming is fine because the reply queue already exists and holds any early
                // reply.
                await channel.BasicPublishAsync(options.Exchange, options.RoutingKey, false, properties, body, cancellationToken).ConfigureAwait(false);
                await channel.BasicConsumeAsync(replyQueueName, true, consumer, cancellationToken).ConfigureAwait(false);

                //This is a blocking call
                if (!respQueue.TryTake(out var result, Timeout))
                {
                    // After 90 seconds with no matching reply the method returns an InternalError
                    // response instead of throwing; this is why TResponse needs a parameterless
                    // constructor.
                    var timeoutResponse = new TResponse
                    {
                        Result = RpcResponse.ResultType.InternalError,
                        ResponseKey = UiLocalizationKey.FailedToCommunicateWithDestinationService,
                        ResponseMessage = UiLocalizationMessage.FailedToCommunicateWithDestinationService
                    };
                    return timeoutResponse;
                }

                return GetMessageFromBody<TResponse>(result.Span);
            }
            finally
            {
                respQueue.Dispose();
            }
        }


        /// <summary>
        /// Serves request-reply calls on the shared consumer channel. Each delivery is deserialized
        /// and passed to the callback, and the response is published back to the requester's
        /// ReplyTo queue with the same CorrelationId that PublishRpc filters on.
        /// </summary>
        public async Task SubscribeRpc<TMessage, TResponse>(EventBusOptions options,
            Func<TMessage, CancellationToken, Task<TResponse>> callbackFunction,
            CancellationToken cancellationToken = default)
            where TMessage : EventBusInternalMessage
            where TResponse : RpcResponse
        {
            await SetChannelOptions(options, _consumerChannel).ConfigureAwait(false);

            // Binding ties the declared queue to the exchange under RoutingKey; without it,
            // messages published to the exchange would not reach this queue.
            await _consumerChannel.QueueBindAsync(options.QueueName, options.Exchange, options.RoutingKey, options.Arguments, cancellationToken: cancellationToken).ConfigureAwait(false);

            var rpcConsumer = new AsyncEventingBasicConsumer(_consumerChannel);
            rpcConsumer.ReceivedAsync += async (_, ea) =>
            {
                try
                {
                    var message = GetMessageFromBody<TMessage>(ea.Body.Span);

                    // The token is the one given at subscription time, so cancelling it affects
                    // every later delivery, not just this one.
                    var response = await callbackFunction(message, cancellationToken)
                            .ConfigureAwait(false)
                        ;

                    var replyProperties = ea.BasicProperties;
                    var responseProperties = new BasicProperties { CorrelationId = replyProperties.CorrelationId };

                    var responseBodyAsByte = GetBodyFromMessage(response);

                    // An empty exchange name means the default exchange, which routes straight to
                    // the queue named by ReplyTo.
                    await _consumerChannel.BasicPublishAsync("", replyProperties.ReplyTo, false, responseProperties, responseBodyAsByte).ConfigureAwait(false);
                    // The ack comes only after the reply is published, so a failure while replying
                    // sends the request to the nack below. Delivery tags belong to a channel,
                    // which is why acks and nacks use _consumerChannel.
                    await _consumerChannel.BasicAckAsync(ea.DeliveryTag, false).ConfigureAwait(false);
                }
                catch
                {
                    // Requeue true returns the request to its queue for another delivery;
                    // rethrowing then hands the exception back to the consumer's event dispatch.
                    await _consumerChannel.BasicNackAsync(ea.DeliveryTag, false, true).ConfigureAwait(false);
                    throw;
                }
            };

            await _consumerChannel.BasicConsumeAsync(options.QueueName, options.AutoAcknowledge, rpcConsumer, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// One-way publish on a throwaway channel, with no message properties, no reply queue and
        /// no waiting for any consumer.
        /// </summary>
        public async Task Publish<T>(T message, EventBusOptions options,
            CancellationToken cancellationToken = default) where T : EventBusInternalMessage
        {
            cancellationToken.ThrowIfCancellationRequested();

            await using (var channel = await _connection.CreateChannelAsync(cancellationToken: cancellationToken).ConfigureAwait(false))
            {
                await SetChannelOptions(options, channel).ConfigureAwait(false);

                var body = GetBodyFromMessage(message);
                await channel.BasicPublishAsync(options.Exchange, options.RoutingKey, body, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Works like SubscribeRpc but sends no reply: the callback's completion acks the delivery,
        /// and any exception nacks it with requeue and is rethrown.
        /// </summary>
        public async Task Subscribe<T>(EventBusOptions options,
            Func<T, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken = default) where T : EventBusInternalMessage
        {
            await SetChannelOptions(options, _consumerChannel).ConfigureAwait(false);

            await _consumerChannel.QueueBindAsync(options.QueueName, options.Exchange, options.RoutingKey, options.Arguments, cancellationToken: cancellationToken).ConfigureAwait(false);

            var consumer = new AsyncEventingBasicConsumer(_consumerChannel);

            consumer.ReceivedAsync += async (_, ea) =>
            {
                var message = GetMessageFromBody<T>(ea.Body.Span);
                try
                {
                    //here we call the after PubSub callback
                    await callbackFunction(message, cancellationToken)
                        .ConfigureAwait(false)
                        ;

                    await _consumerChannel.BasicAckAsync(ea.DeliveryTag, false).ConfigureAwait(false);
                }
                catch
                {
                    await _consumerChannel.BasicNackAsync(ea.DeliveryTag, false, true).ConfigureAwait(false);
                    throw;
                }
            };

            await _consumerChannel.BasicConsumeAsync(options.QueueName, options.AutoAcknowledge, consumer, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The queue and the exchange are declared with the same Durable, AutoDelete and Arguments.
        /// Repeating a declare with matching settings is harmless, but if a queue or exchange
        /// already exists with different settings, the broker rejects the declare.
        /// </summary>
        private static async Task SetChannelOptions(EventBusOptions options, IChannel channel)
        {
            await channel.QueueDeclareAsync(
                options.QueueName,
                options.Durable,
                options.Exclusive,
                options.AutoDelete,
                options.Arguments);

            await channel.ExchangeDeclareAsync(
                options.Exchange,
                options.ExchangeType,
                options.Durable,
                options.AutoDelete,
                options.Arguments);
        }

        /// <summary>
        /// Both directions use SerializationHelper.DefaultWithTypeNameHandling and UTF-8, so
        /// publisher and consumer must keep these settings in step for messages to round-trip.
        /// </summary>
        private static ReadOnlyMemory<byte> GetBodyFromMessage<T>(T message)
        {
            var jsonMessage = JsonConvert.SerializeObject(
                message,
                SerializationHelper.DefaultWithTypeNameHandling
            );

            var body = Encoding.UTF8.GetBytes(jsonMessage);
            return body;
        }

        private static T GetMessageFromBody<T>(ReadOnlySpan<byte> body)
        {
            return JsonConvert.DeserializeObject<T>(
                Encoding.UTF8.GetString(body),
                SerializationHelper.DefaultWithTypeNameHandling
            );
        }

        /// <summary>
        /// Waits synchronously on the async close before disposing the connection, then disposes
        /// the consumer channel.
        /// </summary>
        public void Dispose()
        {
            if (_connection is { })
            {
                _connection.CloseAsync().GetAwaiter().GetResult();
                //this also disposes all channels that were opened with the connection
                _connection.Dispose();
            }

            _consumerChannel?.Dispose();
        }
    }
}
