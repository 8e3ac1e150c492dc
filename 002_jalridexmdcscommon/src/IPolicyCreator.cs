using Polly.Retry;

namespace jalridex.mdcs.common;

/// <summary>
/// Builds a retry policy; implementations may pass over the errors given in ignoredErrorCodes.
/// </summary>
public interface IPolicyCreator<T>
{
    AsyncRetryPolicy CreateRetryPolicy(IEnumerable<T>? ignoredErrorCodes = null);
}
