using System.Text;
using RabbitMQ.Client;

namespace jalridex.mdcs.api.gateway.Tests;

/// <summary>
/// A queue of its own on the older bus's broker (RABBITMQ_HOST, default virtual host), bound to an exchange with the
/// routing key a receiving program binds, so a test sees what the gateway publishes there.
/// </summary>
internal sealed class BusProbe : IAsyncDisposable
{
    private readonly IConnection _connection;
    private readonly IChannel _channel;
    private readonly string _queue;

    private BusProbe(IConnection connection, IChannel channel, string queue) => (_connection, _channel, _queue) = (connection, channel, queue);

    public static async Task<BusProbe> BindAsync(string exchange, string routingKey)
    {
        var connection = await new ConnectionFactory { HostName = Environment.GetEnvironmentVariable("RABBITMQ_HOST") ?? "localhost" }.CreateConnectionAsync();
        var channel = await connection.CreateChannelAsync();
        // Declared as 009 declares its exchanges (durable direct), in case nothing has published there yet.
        await channel.ExchangeDeclareAsync(exchange, ExchangeType.Direct, durable: true);
        var queue = (await channel.QueueDeclareAsync()).QueueName;
        await channel.QueueBindAsync(queue, exchange, routingKey);
        return new BusProbe(connection, channel, queue);
    }

    /// <summary>The first message's body that contains <paramref name="text"/>, or null after 20 seconds.</summary>
    public async Task<string?> ReceiveAsync(string text)
    {
        for (var i = 0; i < 100; i++)
        {
            if (await _channel.BasicGetAsync(_queue, autoAck: true) is { } message)
            {
                var body = Encoding.UTF8.GetString(message.Body.Span);
                if (body.Contains(text)) return body;
                continue;
            }

            await Task.Delay(200);
        }

        return null;
    }

    public async ValueTask DisposeAsync()
    {
        await _channel.DisposeAsync();
        await _connection.DisposeAsync();
    }
}
