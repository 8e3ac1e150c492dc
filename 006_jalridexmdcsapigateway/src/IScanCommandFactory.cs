/*
 * Builds scan commands: a config update for a storage, a scan start for a user, and a stop command
 * that takes no arguments.
 */
namespace jalridex.mdcs.api.gateway
{
    public interface IScanCommandFactory
    {
        IUpdateScanConfigCommand UpdateScanConfigCommand(UpdateScanConfigParameters editScanConfigParameters, string storageId);
        IStartScanCommand StartScanCommand(AddScanParameters addScanParameters, string userId);
        IStopScanCommand StopScanCommand();
    }
}
