/*
 * Builds licensing commands. Online and offline activation both return IActivationCommand with
 * different parameters; deactivation and license retrieval take none.
 */
namespace jalridex.mdcs.api.gateway
{
    public interface ILicensingCommandFactory
    {
        IActivationCommand OnlineActivationCommand(OnlineActivationParameters onlineActivationParameters);
        IActivationCommand OfflineActivationCommand(OfflineActivationParameters offlineActivationParameters);
        IDeactivationCommand DeactivationCommand();
        IGetLicenseCommand GetLicenseCommand();
    }
}
