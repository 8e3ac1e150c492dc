/*
 * Builds a Polly policy that retries on MongoException up to twice, ten seconds apart, so at most
 * three attempts run.
 */
using Polly;
using Polly.Retry;
using MongoDB.Driver;

namespace jalridex.mdcs.data.layer
{
    public sealed class GenericProviderRetryPolicy : IGenericProviderRetryPolicy
    {
        public AsyncRetryPolicy CreateRetryPolicy() => Policy
            .Handle<MongoException>()
            .WaitAndRetryAsync(2, _ => TimeSpan.FromSeconds(10));
    }
}
