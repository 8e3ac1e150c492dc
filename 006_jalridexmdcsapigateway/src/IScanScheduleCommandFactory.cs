/*
 * Builds scan schedule commands. Adding needs the storage and user ids; updating needs only the
 * storage id.
 */
namespace jalridex.mdcs.api.gateway
{
    public interface IScanScheduleCommandFactory
    {
        IAddScanScheduleCommand AddScanScheduleCommand(AddScanScheduleParameters addScanScheduleParameters, string storageId, string userId);
        IUpdateScanScheduleCommand UpdateScanScheduleCommand(UpdateScanScheduleParameters updateScanScheduleParameters, string storageId);
    }
}
