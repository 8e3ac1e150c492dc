/*
 * Subscribes the terraform service's handlers to its four event bus events. Generate and Get are
 * RPC subscriptions, whose handlers return a response to the caller. Run and Clean are plain
 * subscriptions, whose handlers return no result. Each subscription gets its options from
 * Events.GetOptions by event name, and the bus comes from EventBusServiceBase.
 */
using jalridex.mdcs.eventbus;

namespace jalridex.mdcs.terraform.service;

public interface IEventBusService
{
    Task SubscribeToGenerateTerraformScriptRpcEvent(Func<GenerateEventBridgeTerraformScriptRpcEvent, CancellationToken, Task<GenerateTerraformScriptRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToRunTerraformScriptEvent(Func<RunEventBridgeTerraformScriptEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToCleanTerraformEnvironmentEvent(Func<CleanEventBridgeTerraformEnvEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToGetTerraformScriptRpcEvent(Func<RetrieveTerraformScriptRpcEvent, CancellationToken, Task<GetTerraformScriptRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
}

public sealed class EventBusService : EventBusServiceBase, IEventBusService
{
    /// <summary>
    /// Passes the factory and RabbitTerraformPrefetchCount to the base, which supplies the EventBus
    /// used below.
    /// </summary>
    public EventBusService(IEventBusFactory eventBusFactory) : base(eventBusFactory, RabbitTerraformPrefetchCount)
    {
    }

    /// <summary>
    /// The handler receives the generate request and the token, and the response it returns is the
    /// RPC reply.
    /// </summary>
    public Task SubscribeToGenerateTerraformScriptRpcEvent(Func<GenerateEventBridgeTerraformScriptRpcEvent, CancellationToken, Task<GenerateTerraformScriptRpcResponse>> callbackFunction, CancellationToken cancellationToken = default) =>
        EventBus.SubscribeRpc(Events.GetOptions(Events.GenerateTerraformScript), callbackFunction, cancellationToken);

    /// <summary>
    /// The handler's task returns no value to the sender; the same holds for the clean subscription
    /// below.
    /// </summary>
    public Task SubscribeToRunTerraformScriptEvent(Func<RunEventBridgeTerraformScriptEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default) =>
        EventBus.Subscribe(Events.GetOptions(Events.RunTerraformScript), callbackFunction, cancellationToken);

    public Task SubscribeToCleanTerraformEnvironmentEvent(Func<CleanEventBridgeTerraformEnvEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default) =>
        EventBus.Subscribe(Events.GetOptions(Events.CleanTerraformEnvironment), callbackFunction, cancellationToken);

    /// <summary>
    /// Like the generate subscription, the handler's returned response is sent back as the reply.
    /// </summary>
    public Task SubscribeToGetTerraformScriptRpcEvent(Func<RetrieveTerraformScriptRpcEvent, CancellationToken, Task<GetTerraformScriptRpcResponse>> callbackFunction, CancellationToken cancellationToken = default) =>
        EventBus.SubscribeRpc(Events.GetOptions(Events.GetTerraformScript), callbackFunction, cancellationToken);
}
