using System.Collections.Concurrent;

namespace jalridex.mdss.workflowmanager.service;

internal interface IActiveJobTracker
{
    /// <summary>
    /// False when the job is already running on this instance.
    /// </summary>
    bool TrackJob(string jobId, string tenantId);

    void UntrackJob(string jobId);

    /// <summary>
    /// Running job ids grouped by tenant.
    /// </summary>
    IEnumerable<IGrouping<string, string>> GetActiveJobsByTenant();
}

internal sealed class ActiveJobTracker : IActiveJobTracker
{
    private readonly ConcurrentDictionary<string, string> _jobs = new();

    public bool TrackJob(string jobId, string tenantId) => _jobs.TryAdd(jobId, tenantId);

    public void UntrackJob(string jobId) => _jobs.TryRemove(jobId, out _);

    public IEnumerable<IGrouping<string, string>> GetActiveJobsByTenant() =>
        _jobs.ToArray().GroupBy(job => job.Value, job => job.Key);
}
