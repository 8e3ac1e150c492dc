using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace jalridex.mdss.eventbus.common.Tests;

public class EventBusOptionsTests
{
    [Fact]
    public void FanoutSubscriber_GetsAQueueOfItsOwnPerServiceInstance()
    {
        var options = EventBusOptions.ForFanoutSubscriber("orders", "orders_exchange", new FanoutSubscriberQueueOptions());

        Assert.Equal($"orders_{ServiceInstance.Id}_queue", options.QueueName);
        Assert.Equal("fanout", options.ExchangeType);
        Assert.Throws<ArgumentException>(() =>
            EventBusOptions.ForFanoutSubscriber("orders_queue", "orders_exchange", new FanoutSubscriberQueueOptions()));
    }

    [Theory]
    [InlineData("1000", 400)]
    [InlineData("70000", 10)]
    public void Prefetch_IsCappedAt400_AndOutOfRangeFallsBackTo10(string value, int expected)
    {
        var name = "TEST_PREFETCH_" + Guid.NewGuid().ToString("N");
        Environment.SetEnvironmentVariable(name, value);

        Assert.Equal(expected, new EventBusConfig(name).PrefetchCount);
    }

    [Fact]
    public void ConsumerMultipliers_AreKeptInTheirRanges()
    {
        var consumer = Environment.GetEnvironmentVariable("RABBITMQ_CONSUMER_MULTIPLIER");
        var rpc = Environment.GetEnvironmentVariable("RABBITMQ_RPC_CONSUMER_MULTIPLIER");
        try
        {
            Environment.SetEnvironmentVariable("RABBITMQ_CONSUMER_MULTIPLIER", "25");
            Environment.SetEnvironmentVariable("RABBITMQ_RPC_CONSUMER_MULTIPLIER", "0");

            var config = new EventBusConfig();

            Assert.Equal(10, config.ConsumerMultiplier);
            Assert.Equal(1, config.RpcConsumerMultiplier);
        }
        finally
        {
            Environment.SetEnvironmentVariable("RABBITMQ_CONSUMER_MULTIPLIER", consumer);
            Environment.SetEnvironmentVariable("RABBITMQ_RPC_CONSUMER_MULTIPLIER", rpc);
        }
    }
}
