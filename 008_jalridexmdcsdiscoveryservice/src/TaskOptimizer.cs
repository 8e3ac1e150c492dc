namespace jalridex.mdcs.discovery.service;

/// <summary>
/// Runs independent steps together when DISCOVERY_SERVICE_PERFORMANCE_OPTIMIZATION is set, else one
/// after another in the given order.
/// </summary>
internal static class TaskOptimizer
{
    public static async Task Schedule(bool runConcurrently, IEnumerable<Func<Task>> tasks)
    {
        if (runConcurrently)
        {
            await Task.WhenAll(tasks.Select(task => task())).ConfigureAwait(false);
            return;
        }

        foreach (var task in tasks) await task().ConfigureAwait(false);
    }
}
