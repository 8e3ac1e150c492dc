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

        private readonly IModel _consumerChannel;

        internal EventBus(IConnection connection, ushort prefetchCount)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            _consumerChannel = _connection.CreateModel();

            //Set How Many Message Would Be Read And Delivered From Queue Before Next Incoming From Producer.
            //https://www.codemag.com/article/1811062/What%E2%80%99s-New-in-RabbitMQ
            _consumerChannel.BasicQos(0, prefetchCount, false);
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
        public Task<TResponse> PublishRpc<TResponse>(EventBusInternalMessage message, EventBusOptions options,
            CancellationToken cancellationToken = default)
            where TResponse : RpcResponse, new()
        {
            cancellationToken.ThrowIfCancellationRequested();

            using var channel = _connection.CreateModel();
            SetChannelOptions(options, channel);

            var respQueue = new BlockingCollection<ReadOnlyMemory<byte>>();
            try
            {
                var replyQueueName = channel.QueueDeclare().QueueName;
                var consumer = new EventingBasicConsumer(channel);

                var correlationId = Guid.NewGuid().ToString();
                var properties = channel.CreateBasicProperties();
                properties.CorrelationId = correlationId;
                properties.ReplyTo = replyQueueName;

                consumer.Received += (_, ea) =>
                {
                    if (!string.Equals(ea.BasicProperties.CorrelationId, correlationId)) return;

                    if (!respQueue.TryAdd(ea.Body, Timeout))
                        ServiceLogger.LogError(LoggerName.MDCSWebService,
                            $"Failed to add response to response queue (correlationId: {correlationId} replyQueue: {replyQueueName})");
                };

                var body = GetBodyFromMessage(message);

                channel.BasicPublish(options.Exchange, options.RoutingKey, properties, body);
                channel.BasicConsume(consumer, replyQueueName, true);

                //This is a blocking call
                if (!respQueue.TryTake(out var result, Timeout))
                {
                    var timeoutResponse = new TResponse
                    {
                        Result = RpcResponse.ResultType.InternalError,
                        ResponseKey = UiLocalizationKey.FailedToCommunicateWithDestinationService,
                        ResponseMessage = UiLocalizationMessage.FailedToCommunicateWithDestinationService
                    };
                    return Task.FromResult(timeoutResponse);
                }

                return Task.FromResult(GetMessageFromBody<TResponse>(result.Span));
            }
            finally
            {
                respQueue.Dispose();
            }
        }


        public async Task SubscribeRpc<TMessage, TResponse>(EventBusOptions options,
            Func<TMessage, CancellationToken, Task<TResponse>> callbackFunction,
            CancellationToken cancellationToken = default)
            where TMessage : EventBusInternalMessage
            where TResponse : RpcResponse
        {
            SetChannelOptions(options, _consumerChannel);

            _consumerChannel.QueueBind(options.QueueName, options.Exchange, options.RoutingKey, options.Arguments);

            var rpcConsumer = new EventingBasicConsumer(_consumerChannel);
            rpcConsumer.Received += async (_, ea) =>
            {
                try
                {
                    var message = GetMessageFromBody<TMessage>(ea.Body.Span);

                    var response = await callbackFunction(message, cancellationToken)
                            .ConfigureAwait(false)
                        ;

                    var replyProperties = ea.BasicProperties;
                    var responseProperties = _consumerChannel.CreateBasicProperties();
                    responseProperties.CorrelationId = replyProperties.CorrelationId;

                    var responseBodyAsByte = GetBodyFromMessage(response);

                    _consumerChannel.BasicPublish("", replyProperties.ReplyTo, responseProperties, responseBodyAsByte);
                    _consumerChannel.BasicAck(ea.DeliveryTag, false);
                }
                catch
                {
                    _consumerChannel.BasicNack(ea.DeliveryTag, false, true);
                    throw;
                }
            };

            _consumerChannel.BasicConsume(options.QueueName, options.AutoAcknowledge, rpcConsumer);

            await Task.CompletedTask;
        }

        public async Task Publish<T>(T message, EventBusOptions options,
            CancellationToken cancellationToken = default) where T : EventBusInternalMessage
        {
            cancellationToken.ThrowIfCancellationRequested();

            using (var channel = _connection.CreateModel())
            {
                SetChannelOptions(options, channel);

                var body = GetBodyFromMessage(message);
                channel.BasicPublish(options.Exchange, options.RoutingKey, null, body);
            }

            await Task.CompletedTask;
        }

        public async Task Subscribe<T>(EventBusOptions options,
            Func<T, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken = default) where T : EventBusInternalMessage
        {
            SetChannelOptions(options, _consumerChannel);

            _consumerChannel.QueueBind(options.QueueName, options.Exchange, options.RoutingKey, options.Arguments);

            var consumer = new EventingBasicConsumer(_consumerChannel);

            consumer.Received += async (_, ea) =>
            {
                var message = GetMessageFromBody<T>(ea.Body.Span);
                try
                {
                    //here we call the after PubSub callback
                    await callbackFunction(message, cancellationToken)
                        .ConfigureAwait(false)
                        ;

                    _consumerChannel.BasicAck(ea.DeliveryTag, false);
                }
                catch
                {
                    _consumerChannel.BasicNack(ea.DeliveryTag, false, true);
                    throw;
                }
            };

            _consumerChannel.BasicConsume(options.QueueName, options.AutoAcknowledge, consumer);

            await Task.CompletedTask;
        }

        private static void SetChannelOptions(EventBusOptions options, IModel channel)
        {
            channel.QueueDeclare(
                options.QueueName,
                options.Durable,
                options.Exclusive,
                options.AutoDelete,
                options.Arguments);

            channel.ExchangeDeclare(
                options.Exchange,
                options.ExchangeType,
                options.Durable,
                options.AutoDelete,
                options.Arguments);
        }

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

        public void Dispose()
        {
            if (_connection is { })
            {
                _connection.Close();
                //this also disposes all channels that were opened with the connection
                _connection.Dispose();
            }

            _consumerChannel?.Dispose();
        }
    }
}
