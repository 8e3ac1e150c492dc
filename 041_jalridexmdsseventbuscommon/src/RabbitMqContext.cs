/*
 * Extends Polly's Context with the EventBusOptions, which every instance must be given at
 * creation.
 */
namespace jalridex.mdss.eventbus.common;

public sealed class RabbitMqContext : Polly.Context
{
    public required EventBusOptions EventBusOptions { get; init; }
}
