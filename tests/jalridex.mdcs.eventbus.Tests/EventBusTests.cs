/*
 * Tests EventBus against a live RabbitMQ. NewOptions gives each test a uniquely named,
 * non-durable, auto-delete queue, exchange and routing key; the test subscribes a handler on them
 * and then publishes. One test checks that two RPC requests in a row each get their own reply on
 * the same bus; the other checks that an event whose handler threw is delivered again.
 */
using System.Runtime.Serialization;
using Xunit;

namespace jalridex.mdcs.eventbus.Tests;

/// <summary>
/// Runs against the local RabbitMQ (.ci/servers.sh; RABBITMQ_HOST, else localhost).
/// </summary>
public sealed class EventBusTests : IDisposable
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    /// <summary>
    /// Each test instance gets its own bus, disposed in Dispose.
    /// </summary>
    private readonly EventBus _bus = new EventBusFactory().CreateEventBus(10,
        Environment.GetEnvironmentVariable("RABBITMQ_HOST") ?? "localhost", 5672);

    /// <summary>
    /// DataContract and DataMember mark which members take part in data-contract serialization.
    /// </summary>
    [DataContract]
    public class TextEvent : EventBusInternalMessage
    {
        [DataMember] public string Text { get; set; } = "";
    }

    [DataContract]
    public class TextResponse : RpcResponse
    {
        [DataMember] public string Text { get; set; } = "";
    }

    private static EventBusOptions NewOptions()
    {
        // The "N" format gives 32 hex digits with no dashes. Queue, exchange and routing key are
        // all derived from this name, so no two tests share a route.
        var name = "test_" + Guid.NewGuid().ToString("N");
        return new EventBusOptions(name + "_queue", name, "direct", name, durable: false, autoDelete: true);
    }

    [Fact]
    public async Task PublishRpc_GetsTheAnswerToItsOwnRequest_AndTheChannelStaysUsable()
    {
        var options = NewOptions();
        await _bus.SubscribeRpc<TextEvent, TextResponse>(options,
            (e, _) => Task.FromResult(new TextResponse { Text = e.Text + "!" }));

        // The second call only succeeds if the first delivery was acknowledged once: a second ack
        // of an auto-acknowledged delivery closes the consumer channel.
        var first = await _bus.PublishRpc<TextResponse>(new TextEvent { Text = "one" }, options).WaitAsync(Wait);
        // WaitAsync bounds each call by Wait, so a lost reply fails the test instead of hanging
        // it.
        var second = await _bus.PublishRpc<TextResponse>(new TextEvent { Text = "two" }, options).WaitAsync(Wait);

        Assert.Equal(("one!", RpcResponse.ResultType.Success), (first.Text, first.Result));
        Assert.Equal("two!", second.Text);
    }

    [Fact]
    public async Task Subscribe_RequeuesAnEventWhoseHandlerFailed()
    {
        var options = NewOptions();
        var attempts = 0;
        var handled = new TaskCompletionSource<string>();
        await _bus.Subscribe<TextEvent>(options, (e, _) =>
        {
            // Interlocked because the handler may run on another thread than the test. Only the
            // first attempt throws.
            if (Interlocked.Increment(ref attempts) == 1) throw new InvalidOperationException("first attempt fails");
            handled.TrySetResult(e.Text);
            return Task.CompletedTask;
        });

        await _bus.Publish(new TextEvent { Text = "again" }, options);

        Assert.Equal("again", await handled.Task.WaitAsync(Wait));
        // Exactly two attempts: the one that failed and the redelivery.
        Assert.Equal(2, attempts);
    }

    public void Dispose() => _bus.Dispose();
}
