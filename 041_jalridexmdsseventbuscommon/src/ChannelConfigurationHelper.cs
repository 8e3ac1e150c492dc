/*
 * Declares a RabbitMQ exchange and its queues on one shared connection, then checks by passive
 * declaration that each exists, logging an error rather than throwing when one is missing.
 * DeclareExchangeAndQueues picks the queue names from the exchange type and queue name, and hands
 * each one to DeclareAndBindQueues, which declares it, binds it if asked, and verifies it.
 * InitializeFanoutQueue runs that path with binding on for fanout exchanges. It records each
 * finished queue name in a concurrent map, so a repeat call for the same name returns early.
 */
using jalridex.mdcs.common;
using RabbitMQ.Client;
using RabbitMQ.Client.Exceptions;
using System.Collections.Concurrent;

namespace jalridex.mdss.eventbus.common
{
    public sealed class ChannelConfigurationHelper
    {
        private IConnection _connection;
        private IChannel _internalChannel;


        /// <summary>
        /// Maps a queue name to whether its setup has finished; being concurrent, reads and writes
        /// from different threads need no lock.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _queueInitializationStatus;

        public ChannelConfigurationHelper(IConnection connection, IChannel internalChannel)
        {
            _connection = connection;
            _internalChannel = internalChannel;

            _queueInitializationStatus = new ConcurrentDictionary<string, bool>();
        }
        internal async Task DeclareExchangeAndQueues(EventBusOptions options, bool bindQueue = false, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A short-lived channel is used for declarations, and each existence check below opens
            // one of its own, because a failed passive declare closes the channel it runs on.
            await using var channel = await _connection.CreateChannelAsync(cancellationToken: cancellationToken);
            // The exchange is declared as not auto-delete, with durability and arguments taken
            // from the queue options; re-declaring an existing exchange with the same settings
            // succeeds, so this step can repeat.
            await channel.ExchangeDeclareAsync(options.Exchange, options.ExchangeType, options.QueueOptions.Durable, false, options.QueueOptions.Arguments, false, false, cancellationToken);
            // A missing exchange is only logged, and the queues are still declared.
            if (!await ExchangeExists(options.Exchange, cancellationToken))
            {
                Serilog.Log.Error("Exchange {Exchange} does not exists", options.Exchange);
            }
            if (!string.IsNullOrWhiteSpace(options.QueueName))
            {
                // A name that passes either QueuesManagement check is declared once, exactly as
                // given, with no priority suffix.
                if (QueuesManagement.IsQueueNameMatching(options.QueueName) || QueuesManagement.IsQueueNameMatchingWildcard(options.QueueName)) {
                    await DeclareAndBindQueues(channel, options, bindQueue, "", cancellationToken);
                 }
                else
                {
                    var priorities = Enum.GetValues<MessagePriority>();

                    // Filter: if it's a Fanout and the queue name already ends with ANY of those suffixes,
                    // we only process that specific one priority for this execution.
                    IEnumerable<MessagePriority> currentPriorities = options.ExchangeType == "fanout"
                        ? priorities.Where(priority => options.QueueName.EndsWith(priority.ToString(), StringComparison.OrdinalIgnoreCase))
                        : priorities;

                    // Example: for a non-fanout exchange and queue Orders, each priority adds a
                    // suffix, giving Orders_Low, Orders_Medium and Orders_High, and binding uses
                    // the same suffix on the routing key. For a fanout queue named OrdersHigh,
                    // only High passes the filter and its suffix is empty, so OrdersHigh itself is
                    // declared.
                    foreach (var priority in currentPriorities)
                    {
                        var prioritySuffix = (options.ExchangeType == "fanout" &&
                                              options.QueueName.EndsWith(priority.ToString(), StringComparison.OrdinalIgnoreCase))
                            ? ""
                            : "_" + priority.ToString();

                        await DeclareAndBindQueues(channel, options, bindQueue, prioritySuffix, cancellationToken);
                    }
                    // Fallback: if it's Fanout and the queue name was NOT already tagged with a priority
                    if (options.ExchangeType == "fanout" && !currentPriorities.Any())
                    {
                        await DeclareAndBindQueues(channel, options, bindQueue, "", cancellationToken);
                    }

                }

            }
         }

        private async Task DeclareAndBindQueues(IChannel channel, EventBusOptions options, bool bindQueue, string prioritySuffix = "", CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var queue = options.QueueName + prioritySuffix;

            // The queue name is final here, suffix included; the two false arguments are passive
            // and noWait, so the call waits for the broker to confirm.
            await channel.QueueDeclareAsync(
                                queue,
                                options.QueueOptions.Durable,
                                options.QueueOptions.Exclusive,
                                options.QueueOptions.AutoDelete,
                                options.QueueOptions.Arguments, false, false,
                                cancellationToken: cancellationToken);

            if (bindQueue) { 
            // This step binds with the suffixed routing key and uses the queue arguments as
            // binding arguments; with bindQueue false, no binding is made here.
            await channel.QueueBindAsync(queue, options.Exchange, options.RoutingKey + prioritySuffix, options.QueueOptions.Arguments,  false, cancellationToken);
            }

            if (!await QueueExists(queue, cancellationToken))
            {
                Serilog.Log.Error("Queue {Queue} does not exists", queue);
            }
        }
        /// <summary>
        /// A missing exchange makes the passive declare fail, which the client raises as
        /// OperationInterruptedException and this method reads as false; other exceptions
        /// propagate.
        /// </summary>
        private async Task<bool> ExchangeExists(string exchangeName, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await using var channel = await _connection.CreateChannelAsync(cancellationToken: cancellationToken);
            try
            {
                await channel.ExchangeDeclarePassiveAsync(exchangeName, cancellationToken);
            }
            catch (OperationInterruptedException)
            {
                return false;
            }
            return true;
        }

        private async Task<bool> QueueExists(string queueName, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await using var channel = await _connection.CreateChannelAsync(cancellationToken: cancellationToken);
            try
            {
                await channel.QueueDeclarePassiveAsync(queueName, cancellationToken);
            }
            catch (OperationInterruptedException)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Returns a new channel on the shared connection without a cancellation token; this helper
        /// keeps no reference to it.
        /// </summary>
        internal Task<IChannel> CreateChannelAsync() => _connection.CreateChannelAsync();

        public void SetQueueInitialized(string queueName, bool isInitialized)
        {
            _queueInitializationStatus[queueName] = isInitialized;
        }

        public bool IsQueueInitialized(string queueName)
        {
            // A name that was never set and a name set to false both read as not initialized.
            return _queueInitializationStatus.TryGetValue(queueName, out var isInitialized) && isInitialized;
        }

        internal async Task InitializeFanoutQueue(EventBusOptions options, CancellationToken cancellationToken = default)
        {
            if (options.ExchangeType != "fanout")
                return;

            if (IsQueueInitialized(options.QueueName))
            {
                return;
            }

            Serilog.Log.Information("({LibraryName}) Initializing fanout queue {QueueName}", LoggerName.EventBusProcessor, options.QueueName);

            // The name is marked only after declaring succeeds, so an exception leaves it unmarked
            // and a later call tries again.
            await DeclareExchangeAndQueues(options, true, cancellationToken);
            SetQueueInitialized(options.QueueName, true);
        }
    }
}
