/*
 * Contracts for per-key decisions on whether to log, with a reset, and a factory taking a service
 * name and an optional time span.
 */
namespace jalridex.mdcs.common;

public interface ILogAggregator
{
    void Reset(string key);
    bool ShouldLog(string key, string? value = null);
}

public interface ILogAggregatorFactory
{
    ILogAggregator CreateLogAggregator(string uniqueServiceName, TimeSpan? timeSpan = null);
}
