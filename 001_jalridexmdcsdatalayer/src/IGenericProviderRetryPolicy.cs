/*
 * Exposes creation of a Polly async retry policy behind an interface.
 */
using Polly.Retry;

namespace jalridex.mdcs.data.layer
{
    public interface IGenericProviderRetryPolicy
    {
        AsyncRetryPolicy CreateRetryPolicy();
    }
}
