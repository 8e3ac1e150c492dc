using System.Reflection;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Xunit;

namespace jalridex.mdss.eventbus.Tests;

/// <summary>
/// The routes are checked against the local RabbitMQ (RABBITMQ_URI, else amqp://localhost:5672),
/// with the binding the consuming service declares on the other end. The bus is never disposed:
/// closing its connection ends the process by design.
/// </summary>
public class EventsTests
{
    private static readonly EventBusFactory Factory = new();
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    // Its own RabbitMQ virtual host (made by .ci/servers.sh): 009's older routes declare file_post_processed_queue durable.
    static EventsTests() => Environment.SetEnvironmentVariable("RABBITMQ_URI", "amqp://guest:guest@127.0.0.1:5672/v040");

    public class TextEvent : EventBusInternalMessage
    {
        public string Text { get; set; } = "";
    }

    [Fact]
    public void EveryEventName_HasARoute_AndUnknownNamesThrow()
    {
        var names = typeof(Events).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => f.IsLiteral).Select(f => (string)f.GetRawConstantValue()!).ToList();

        Assert.Contains("GetTelemetryConfigEvent", names);
        Assert.All(names, name => Assert.NotNull(Events.GetOptions(name)));
        Assert.Throws<KeyNotFoundException>(() => Events.GetOptions("NoSuchEvent"));
    }

    [Fact]
    public async Task TelemetryConfigRequest_IsAnsweredByTheJobDispatchersBinding()
    {
        var bus = await Factory.CreateEventBus(new EventBusConfig());
        var jobDispatcherBinding = new EventBusOptions("get_telemetry_config_queue", "job_dispatcher", "direct",
            "get_telemetry_config", new QueueOptions(false, false, false, false, null), null);
        await bus.SubscribeRpc<GetTelemetryConfigRpcEvent, GetTelemetryConfigRpcResponse>(jobDispatcherBinding,
            (e, _) => Task.FromResult(new GetTelemetryConfigRpcResponse { Result = RpcResponse.ResultType.Success, ResponseMessage = e.TenantId }));

        var response = await bus.PublishRpc<GetTelemetryConfigRpcEvent, GetTelemetryConfigRpcResponse>(
            new GetTelemetryConfigRpcEvent { TenantId = "t-telemetry", MessagePriority = MessagePriority.High },
            Events.GetOptions(Events.GetTelemetryConfig), new CancellationTokenSource(Wait).Token);

        Assert.Equal(RpcResponse.ResultType.Success, response.Result);
        Assert.Equal("t-telemetry", response.ResponseMessage);
    }

    [Fact]
    public async Task FilePostProcessed_ReachesTheQueueScanningAndRemediationsDeclare()
    {
        var bus = await Factory.CreateEventBus(new EventBusConfig());
        var text = Guid.NewGuid().ToString("N");
        var received = new TaskCompletionSource();
        await bus.Subscribe<TextEvent>(
            EventBusOptions.ForFanoutCompetingConsumer("file_post_processed_queue", "file_post_processed_exchange"),
            (e, _) => { if (e.Text == text) received.TrySetResult(); return Task.CompletedTask; });

        await bus.Publish(new TextEvent { TenantId = "t", Text = text, MessagePriority = MessagePriority.Medium },
            Events.GetOptions(Events.FilePostProcessedEvent));

        await received.Task.WaitAsync(Wait);
    }
}
