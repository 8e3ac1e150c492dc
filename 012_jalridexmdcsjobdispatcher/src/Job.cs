using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Base implementation of a job that runs once or periodically on a timer
/// </summary>
internal abstract class Job : IJob
{
    private readonly SemaphoreSlim Semaphore = new(1, 1);

    private System.Timers.Timer? _timer;

    /// <summary>
    /// The amount of time between runs
    /// </summary>
    protected abstract TimeSpan RunInterval { get; }

    /// <summary>
    /// The job name to use when logging
    /// </summary>
    protected abstract string JobName { get; }

    /// <summary>
    /// Whether or not a semaphore should be used when running the job
    /// </summary>
    protected abstract bool UseSemaphore { get; }

    /// <summary>
    /// The job to do
    /// </summary>
    /// <param name="cancellationToken">A cancellation token to signal when the job is allowed to exit</param>
    protected abstract Task DoJob(CancellationToken cancellationToken);

    /// <summary>
    /// Whether or not the timer should automatically restart as soon as it fires, defaults to true
    /// </summary>
    protected virtual bool AutoReset => true;

    public async Task StartJob(
        CancellationToken cancellationToken = default)
    {
        // An already cancelled token throws here without being logged.
        cancellationToken.ThrowIfCancellationRequested();

        // The first run happens straight away; the timer fires first after one RunInterval.
        await ExecuteJob(cancellationToken);

        if (RunInterval == TimeSpan.Zero)
        {
            // Only execute the job once
            return;
        }

        _timer = new System.Timers.Timer(RunInterval.TotalMilliseconds);
        // The handler is async void, so ExecuteJob must catch every exception itself; none may
        // escape to the timer thread.
        _timer.Elapsed += async (_, _) =>
        {
            await ExecuteJob(cancellationToken);
        };
        _timer.AutoReset = AutoReset;
        _timer.Enabled = true;
    }

    protected void AdjustTimerInterval(int newIntervalInSeconds)
    {
        // There is no timer for one-time jobs or before StartJob reaches its timer setup, so
        // nothing changes.
        if (_timer == null)
        {
            return;
        }

        // Both sides are milliseconds, so newIntervalInSeconds times 1000 must fit in an int.
        if ((int)_timer.Interval != newIntervalInSeconds * 1000)
        {
            // Only adjust the timer if the new interval is different
            _timer.Interval = newIntervalInSeconds * 1000;

            Log.Information("Adjusted timer interval to {NewIntervalInSeconds} seconds", newIntervalInSeconds);
        }
    }

    protected virtual Task DoJobInternal(
        CancellationToken cancellationToken)
    {
        return DoJob(cancellationToken);
    }

    private async Task ExecuteJob(
        CancellationToken cancellationToken)
    {
        var lockAcquired = false;
        try
        {
            if (UseSemaphore)
            {
                // A zero timeout makes the wait return false at once if a run is still in
                // progress, so an overlapping run is skipped rather than queued.
                lockAcquired = await Semaphore.WaitAsync(0, cancellationToken);
                if (!lockAcquired)
                {
                    return;
                }
            }

            await DoJobInternal(cancellationToken);
        }
        catch (TimeoutException ex)
        {
            // This catch must stay ahead of the general Exception catch, or it would never match.
            Log.Error(ex, "{JobName} failed to connect to the database", JobName);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Error(ex, "Failed to execute {JobName}", JobName);
        }
        catch (OperationCanceledException ex)
        {
            Log.Error(ex, "{JobName} was cancelled", JobName);
        }
        finally
        {
            // Release only what this call took; releasing a lock held by another run would let two
            // runs overlap.
            if (UseSemaphore && lockAcquired)
            {
                try
                {
                    Semaphore.Release();
                }
                catch (ObjectDisposedException)
                {
                    // The job was disposed while this run was executing; there is nothing left to release.
                }
            }
        }
    }

    protected virtual TemplateLog GetJobTemplateLog(string tenantId = "")
    {
        if (RunInterval == TimeSpan.Zero)
        {
            return new TemplateLog("one time job {JobName} at {JobStartTime}", [JobName, DateTime.UtcNow]);
        }

        return new TemplateLog("periodic job {JobName} at {JobStartTime}", [JobName, DateTime.UtcNow]);
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            _timer?.Dispose();
            Semaphore.Dispose();
        }
    }
}
