using jalridex.mdcs.common;

namespace jalridex.mdss.caching;

/// <summary>
/// Creates the retry policy that every cache call runs through.
/// </summary>
public interface ICacheServiceRetryPolicy : IPolicyCreator<Exception>;
