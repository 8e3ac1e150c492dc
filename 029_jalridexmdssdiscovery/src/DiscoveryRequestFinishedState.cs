/*
 * Detailed finish states; Failed equals StorageDiscoveryFailed, and Aborted and Stopped equal
 * Cancelled, so these cannot be told apart at runtime.
 */
namespace jalridex.mdss.discovery;

public enum DiscoveryRequestFinishedState
{
    NotApplicable = 0,
    Cancelled = 1,
    StorageDiscoveryCompleted = 2,
    DirectoryDiscoveryCompleted = 3,
    StorageDiscoveryFailed = 4,
    DirectoryDiscoveryFailed = 5,
    DiscoveryFinished = 6,
    Failed = StorageDiscoveryFailed,
    Aborted = Cancelled,
    Stopped = Cancelled,
    Running = 7,
    TimedOut = 8
}
