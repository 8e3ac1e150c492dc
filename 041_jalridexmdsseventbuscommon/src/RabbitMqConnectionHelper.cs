/*
 * Opens a RabbitMQ connection, retrying on unreachable-broker errors with a fixed delay until an
 * overall timeout. A final failure is converted into ConnectFailureException.
 */
using Polly;
using Polly.Timeout;
using RabbitMQ.Client;
using RabbitMQ.Client.Exceptions;

namespace jalridex.mdss.eventbus.common;

public static class RabbitMqConnectionHelper
{
    internal static async Task<IConnection> CreateConnection(ConnectionFactory connFactory, EventBusConfig eventBusConfig, CancellationToken cancellationToken)
    {
        var timeoutPolicy = Policy.TimeoutAsync(eventBusConfig.MaxRetryTimeout);
        var waitAndRetry = Policy.Handle<BrokerUnreachableException>().WaitAndRetryForeverAsync(retryAttempt => eventBusConfig.MaxRetryDelay);
        // Timeout is the outer policy, so MaxRetryTimeout caps all attempts and delays together,
        // not each single attempt.
        var policy = timeoutPolicy.WrapAsync(waitAndRetry);

        try
        {
            return await policy.ExecuteAsync(async ct =>
            {
                return await connFactory.CreateConnectionAsync(ct);
            }, cancellationToken);
        }
        catch (Exception ex) when (ex is BrokerUnreachableException or TimeoutRejectedException)
        {
            // Cancellation by the caller is not matched by this filter and propagates unchanged.
            throw new ConnectFailureException("Unable to initialize connection", ex);
        }
    }
}
