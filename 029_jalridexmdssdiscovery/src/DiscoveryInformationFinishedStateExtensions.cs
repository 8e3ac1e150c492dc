/*
 * Turns a discovery's mode and a completed or failed outcome into one finished state for the
 * discovery request.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

public static class DiscoveryInformationFinishedStateExtensions
{
    /// <summary>
    /// Assumes success. A Storage-mode discovery yields StorageDiscoveryCompleted and a
    /// Directory-mode one yields DirectoryDiscoveryCompleted.
    /// </summary>
    public static DiscoveryRequestFinishedState GetDiscoveryRequestFinishedState(this DiscoveryInformation discoveryInformation) =>
        discoveryInformation.GetDiscoveryRequestFinishedState(DiscoveryRequestFinishedBasicState.Completed);

    public static DiscoveryRequestFinishedState GetDiscoveryRequestFinishedState(this DiscoveryInformation discoveryInformation, DiscoveryRequestFinishedBasicState basicState)
    {
        // Switches on mode, then on outcome; for example, Directory with Failed gives
        // DirectoryDiscoveryFailed. Any other mode, or any outcome besides Completed and Failed,
        // yields NotApplicable.
        return discoveryInformation.DiscoveryMode switch
        {
            DiscoveryMode.Storage => basicState switch
            {
                DiscoveryRequestFinishedBasicState.Completed => DiscoveryRequestFinishedState.StorageDiscoveryCompleted,
                DiscoveryRequestFinishedBasicState.Failed => DiscoveryRequestFinishedState.StorageDiscoveryFailed,
                _ => DiscoveryRequestFinishedState.NotApplicable
            },
            DiscoveryMode.Directory => basicState switch
            {
                DiscoveryRequestFinishedBasicState.Completed => DiscoveryRequestFinishedState.DirectoryDiscoveryCompleted,
                DiscoveryRequestFinishedBasicState.Failed => DiscoveryRequestFinishedState.DirectoryDiscoveryFailed,
                _ => DiscoveryRequestFinishedState.NotApplicable
            },
            _ => DiscoveryRequestFinishedState.NotApplicable
        };
    }
}
