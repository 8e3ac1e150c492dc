/*
 * Checks the static routing table in Events. GetOptions maps each event name to a queue, a direct
 * exchange and a routing key. Both Events' own constants and the constants in Events.Names have
 * entries, and an unknown name throws.
 */
using System.Reflection;
using Xunit;

namespace jalridex.mdcs.eventbus.Tests;

public class EventsTests
{
    /// <summary>
    /// Uses reflection to read every public static const field of the type and returns its value;
    /// the cast expects each such constant to be a string.
    /// </summary>
    private static IEnumerable<string> AllNames(Type type) => type
        .GetFields(BindingFlags.Public | BindingFlags.Static)
        .Where(f => f.IsLiteral)
        .Select(f => (string)f.GetRawConstantValue()!);

    [Theory]
    [InlineData(Events.FileScanned, "file_scanned_queue", "scanning_post_actions", "file_scanned")]
    [InlineData(Events.DiscoveryError, "discovery_error_queue", "discovery_load_balancer", "discovery_error")]
    [InlineData(Events.ShutDownDiscoveryService, "shutdown_discovery_service_queue", "gateway_discovery", "shutdown_discovery_service")]
    [InlineData(Events.ShutDownPostActionsService, "shutdown_post_actions_service_queue", "gateway_post_action", "shutdown_post_actions_service")]
    [InlineData(Events.RevertEncryptedFileComplete, "revert_encrypted_file_complete_queue", "post_action_gateway", "revert_encrypted_file_complete")]
    public void GetOptions_RoutesEachEventToItsQueueOnADirectExchange(string name, string queue, string exchange, string routingKey)
    {
        var options = Events.GetOptions(name);

        Assert.Equal((queue, exchange, "direct", routingKey),
            (options.QueueName, options.Exchange, options.ExchangeType, options.RoutingKey));
    }

    [Fact]
    public void EveryEventName_HasAnEntryThatTheHandlerAcknowledges_ButTheShutdownsAreAcknowledgedOnDelivery()
    {
        var names = AllNames(typeof(Events)).Concat(AllNames(typeof(Events.Names))).ToList();

        // AutoAcknowledge is true for the two shutdown events and false for every other name.
        Assert.All(names, name => Assert.Equal(name is Events.ShutDownDiscoveryService or Events.ShutDownPostActionsService,
            Events.GetOptions(name).AutoAcknowledge));
        // Assert.Same requires one shared options instance for both names, not two equal copies.
        Assert.Same(Events.GetOptions(Events.FileScanned), Events.GetOptions(Events.Names.FileScannedEvent));
    }

    [Fact]
    public void GetOptions_OfAnUnknownName_Throws()
    {
        // GetOptions has no default entry for a name it does not know.
        Assert.Throws<KeyNotFoundException>(() => Events.GetOptions("NoSuchEvent"));
    }
}
