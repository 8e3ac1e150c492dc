/*
 * Checks that the policy from GenericProviderRetryPolicy.CreateRetryPolicy runs a failing delegate
 * only once on InvalidOperationException, but runs it again after a MongoException.
 */
using MongoDB.Driver;
using Xunit;

namespace jalridex.mdcs.data.layer.Tests;

public sealed class RetryPolicyTests
{
    [Fact]
    public async Task RetriesMongoErrors_ButNotOtherErrors()
    {
        var policy = new GenericProviderRetryPolicy().CreateRetryPolicy();
        var calls = 0;

        await Assert.ThrowsAsync<InvalidOperationException>(() => policy.ExecuteAsync(() => { calls++; throw new InvalidOperationException(); }));
        Assert.Equal(1, calls);

        calls = 0;
        // The first call throws MongoException and the second completes, so a final count of 2
        // shows the policy retried and then succeeded.
        await policy.ExecuteAsync(() => ++calls == 1 ? throw new MongoException("down") : Task.CompletedTask);
        Assert.Equal(2, calls);
    }
}
