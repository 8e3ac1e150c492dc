/*
 * Exercises EventBus against a live broker. Each test creates its own exchange and queue names
 * from a new Guid, and an x-expires argument has the broker delete the unused queues. A message's
 * priority selects a queue or routing key with a suffix such as "_High", which is why the
 * raw-channel tests add it by hand. Tests wait on TaskCompletionSources for at most Wait. Some
 * open a second raw connection to delete or redeclare exchanges behind the bus's back.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Xunit;

namespace jalridex.mdss.eventbus.common.Tests;

/// <summary>
/// Runs against the local RabbitMQ (RABBITMQ_URI, else amqp://localhost:5672). The bus is never
/// disposed: closing its connection ends the process by design.
/// </summary>
public class EventBusTests
{
    /// <summary>
    /// One factory serves every test, but Bus creates a new bus on each call.
    /// </summary>
    private static readonly EventBusFactory Factory = new();
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    public class TextEvent : EventBusInternalMessage
    {
        public string Text { get; set; } = "";
        public System.Text.Json.JsonElement? Content { get; set; }
    }

    public class TextResponse : RpcResponse
    {
        public string Text { get; set; } = "";
    }

    private static Task<EventBus> Bus() => Factory.CreateEventBus(new EventBusConfig());

    /// <summary>
    /// The name is "test_" plus 32 hex digits; the exchange and routing key use it as is, and the
    /// queue adds "_queue". An x-expires of 60000 ms lets the broker drop the non-durable queue
    /// after a minute unused.
    /// </summary>
    private static EventBusOptions NewDirectOptions(out string queue)
    {
        var name = "test_" + Guid.NewGuid().ToString("N");
        queue = name + "_queue";
        var expires = new Dictionary<string, object> { ["x-expires"] = 60_000 };
        return new EventBusOptions(queue, name, "direct", name, new QueueOptions(durable: false, arguments: expires));
    }

    [Fact]
    public async Task PublishedEvent_WaitsInItsPriorityQueue_UntilSubscribed()
    {
        var bus = await Bus();
        var options = NewDirectOptions(out var queue);

        await bus.Publish(new TextEvent { TenantId = "t", Text = "hello", MessagePriority = MessagePriority.High }, options);
        // The pause gives the broker time to enqueue the message before its depth is read.
        await Task.Delay(500);

        Assert.Equal(1, await bus.GetNumberOfMessagesInQueue(queue, MessagePriority.High));
        // A High message must count only in the High queue.
        Assert.Equal(0, await bus.GetNumberOfMessagesInQueue(queue, MessagePriority.Low));

        var received = new TaskCompletionSource<string>();
        await bus.Subscribe<TextEvent>(options, (e, _) => { received.TrySetResult(e.Text); return Task.CompletedTask; });
        Assert.Equal("hello", await received.Task.WaitAsync(Wait));
    }

    [Fact]
    public async Task ReceivedEvent_KeepsTheIdItWasSentWith()
    {
        var bus = await Bus();
        var options = NewDirectOptions(out _);
        var sent = new TextEvent { TenantId = "t", Text = "id", MessagePriority = MessagePriority.Low };

        var received = new TaskCompletionSource<Guid>();
        await bus.Subscribe<TextEvent>(options, (e, _) => { received.TrySetResult(e.Id); return Task.CompletedTask; });
        await bus.Publish(sent, options);

        // The Id is fixed when the event is built and must survive serialization.
        Assert.Equal(sent.Id, await received.Task.WaitAsync(Wait));
    }

    [Fact]
    public async Task QueueDepth_IsCountedAgain_AfterAMissingQueueAppears()
    {
        var bus = await Bus();
        var options = NewDirectOptions(out var queue);

        // The queue does not exist yet, so its depth reads 0. The next count must query again
        // rather than keep that result.
        Assert.Equal(0, await bus.GetNumberOfMessagesInQueue(queue, MessagePriority.High));
        await bus.Publish(new TextEvent { TenantId = "t", Text = "hello", MessagePriority = MessagePriority.High }, options);
        await Task.Delay(500);

        Assert.Equal(1, await bus.GetNumberOfMessagesInQueue(queue, MessagePriority.High));
    }

    [Fact]
    public async Task QueueDepth_OfAQueueItMayNotRead_IsAnError_NotZero()
    {
        var bus = await Bus();
        await using var other = await new RabbitMQ.Client.ConnectionFactory { Uri = new EventBusConfig().RabbitMqUri }.CreateConnectionAsync();
        await using var channel = await other.CreateChannelAsync();
        var queue = "test_" + Guid.NewGuid().ToString("N");
        // Another connection's exclusive queue, as every bus's RPC reply queues are.
        await channel.QueueDeclareAsync(queue + "_High", durable: false, exclusive: true, autoDelete: true);

        // The refusal must surface as an exception rather than a depth of 0.
        await Assert.ThrowsAnyAsync<RabbitMQ.Client.Exceptions.OperationInterruptedException>(() => bus.GetNumberOfMessagesInQueue(queue, MessagePriority.High));
    }

    [Fact]
    public async Task Publish_AfterItsExchangeWasDeleted_IsDeliveredOnTheRetry()
    {
        var bus = await Bus();
        var exchange = "test_" + Guid.NewGuid().ToString("N");
        // The queue outlives the one-minute wait before the retry.
        var options = new EventBusOptions(exchange + "_queue", exchange, "direct", exchange,
            new QueueOptions(durable: false, arguments: new Dictionary<string, object> { ["x-expires"] = 300_000 }));
        var sent = (string text) => bus.Publish(new TextEvent { TenantId = "t", Text = text, MessagePriority = MessagePriority.Low }, options);
        await sent("first");
        await using (var other = await new RabbitMQ.Client.ConnectionFactory { Uri = new EventBusConfig().RabbitMqUri }.CreateConnectionAsync())
        await using (var channel = await other.CreateChannelAsync())
            await channel.ExchangeDeleteAsync(exchange);
        await sent("lost"); // the broker closes the publishing channel with a 404
        await Task.Delay(500);

        // Ninety seconds covers the one-minute wait before the retry.
        await sent("retried").WaitAsync(TimeSpan.FromSeconds(90));

        var received = new TaskCompletionSource<string>();
        // Only "retried" completes the source, because "first" is also queued.
        await bus.Subscribe<TextEvent>(options, (e, _) => { if (e.Text == "retried") received.TrySetResult(e.Text); return Task.CompletedTask; });
        Assert.Equal("retried", await received.Task.WaitAsync(Wait));
    }

    [Fact]
    public async Task RpcRequest_GetsTheSubscribersResponse()
    {
        var bus = await Bus();
        var options = NewDirectOptions(out _);
        await bus.SubscribeRpc<TextEvent, TextResponse>(options,
            (e, _) => Task.FromResult(new TextResponse { Result = RpcResponse.ResultType.Success, Text = e.Text + "!" }));

        var response = await bus.PublishRpc<TextEvent, TextResponse>(
            new TextEvent { TenantId = "t", Text = "ping", MessagePriority = MessagePriority.Medium }, options);

        Assert.Equal(RpcResponse.ResultType.Success, response.Result);
        Assert.Equal("ping!", response.Text);
    }

    [Fact]
    public async Task RpcRequests_OneAfterAnother_EachGetTheirResponse_WithTheirJsonContent()
    {
        var bus = await Factory.CreateEventBus(new EventBusConfig());
        var options = NewDirectOptions(out _);
        await bus.SubscribeRpc<TextEvent, TextResponse>(options,
            (e, _) => Task.FromResult(new TextResponse { Result = RpcResponse.ResultType.Success, Text = e.Text + e.Content?.GetProperty("Mark").GetString() }));

        foreach (var text in new[] { "one", "two" })
        {
            // The JSON element must round-trip, and the handler reads its Mark property.
            var content = System.Text.Json.JsonSerializer.SerializeToElement(new { Mark = "!" });
            var response = await bus.PublishRpc<TextEvent, TextResponse>(
                new TextEvent { TenantId = "t", Text = text, Content = content, MessagePriority = MessagePriority.Low }, options).WaitAsync(Wait);
            Assert.Equal(text + "!", response.Text);
        }
    }

    [Fact]
    public async Task RpcRequest_AfterItsExchangeWasDeletedAndMadeAgain_GetsItsResponse()
    {
        var bus = await Bus();
        var options = NewDirectOptions(out var queue);
        // The exchange name is the queue name without "_queue".
        var exchange = queue[..^"_queue".Length];
        await bus.SubscribeRpc<TextEvent, TextResponse>(options,
            (e, _) => Task.FromResult(new TextResponse { Result = RpcResponse.ResultType.Success, Text = e.Text + "!" }));
        TextEvent Request(string text) => new() { TenantId = "t", Text = text, MessagePriority = MessagePriority.High };
        await using var other = await new RabbitMQ.Client.ConnectionFactory { Uri = new EventBusConfig().RabbitMqUri }.CreateConnectionAsync();
        await using var channel = await other.CreateChannelAsync();

        await bus.PublishRpc<TextEvent, TextResponse>(Request("first"), options);
        await channel.ExchangeDeleteAsync(exchange);
        // The cancellation stops the lost request after 2 s, so it doesn't wait for a reply. The 3
        // s pause then lets the bus see its closed channel.
        using var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(2));
        _ = bus.PublishRpc<TextEvent, TextResponse>(Request("lost"), options, cancel.Token); // the broker closes the request channel with a 404
        await Task.Delay(3000);
        // The subscriber's service declares its exchange again, as it does when it restarts.
        await channel.ExchangeDeclareAsync(exchange, "direct", durable: false, autoDelete: false, arguments: new Dictionary<string, object?> { ["x-expires"] = 60_000 });
        // The High queue is bound again with the exchange name plus "_High", the key a High
        // request is routed by.
        await channel.QueueBindAsync(queue + "_High", exchange, exchange + "_High");

        var response = await bus.PublishRpc<TextEvent, TextResponse>(Request("again"), options).WaitAsync(Wait);
        Assert.Equal("again!", response.Text);
    }

    [Fact]
    public async Task RequeueException_HasTheEventDeliveredAgain()
    {
        var bus = await Bus();
        var options = NewDirectOptions(out _);
        var calls = 0;
        var secondDelivery = new TaskCompletionSource();
        await bus.Subscribe<TextEvent>(options, (_, _) =>
        {
            // Interlocked keeps the count exact even if the handler runs on other threads. Only
            // the first delivery throws.
            if (Interlocked.Increment(ref calls) == 1)
                throw new RequeueException("not yet", new TimeoutException());
            secondDelivery.TrySetResult();
            return Task.CompletedTask;
        });

        await bus.Publish(new TextEvent { TenantId = "t", Text = "retry", MessagePriority = MessagePriority.Low }, options);

        await secondDelivery.Task.WaitAsync(Wait);
        Assert.Equal(2, calls);
    }

    [Fact]
    public async Task AFailedExistenceCheck_LeavesTheSharedChannelOpen()
    {
        await using var connection = await new RabbitMQ.Client.ConnectionFactory { Uri = new EventBusConfig().RabbitMqUri }.CreateConnectionAsync();
        var shared = await connection.CreateChannelAsync();
        var name = "test_" + Guid.NewGuid().ToString("N");
        // Queues that expire at once are gone when their existence is checked.
        var expiring = new Dictionary<string, object> { ["x-expires"] = 1 };

        await new ChannelConfigurationHelper(connection, shared).DeclareExchangeAndQueues(
            new EventBusOptions(name + "_queue", name, "direct", name, new QueueOptions(durable: false, arguments: expiring)));

        // In AMQP a failed passive declare closes the channel it ran on, so the helper must keep
        // that failure off shared.
        Assert.True(shared.IsOpen);
    }
}
