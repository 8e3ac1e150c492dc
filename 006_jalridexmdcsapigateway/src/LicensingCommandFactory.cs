/*
 * Builds licensing commands for online and offline activation, deactivation and reading the
 * license. Each command is a new object, and every one of them receives the single license client
 * injected at construction.
 */
using jalridex.mdcs.license.client;

namespace jalridex.mdcs.api.gateway;

internal sealed class LicensingCommandFactory : ILicensingCommandFactory
{
    private readonly ILicenseClient _licenseClient;
        
    public LicensingCommandFactory(ILicenseClient licenseClient)
    {
        // A null client fails here, when the factory is built, instead of later when a command
        // runs, because every command created below is handed this client.
        _licenseClient = licenseClient ?? throw new ArgumentNullException(nameof(licenseClient));
    }

    public IActivationCommand OnlineActivationCommand(OnlineActivationParameters onlineActivationParameters)
    {
        return new OnlineActivationCommand(_licenseClient, onlineActivationParameters);
    }
        
    public IActivationCommand OfflineActivationCommand(OfflineActivationParameters offlineActivationParameters)
    {
        return new OfflineActivationCommand(_licenseClient, offlineActivationParameters);
    }
        
    public IDeactivationCommand DeactivationCommand()
    {
        return new DeactivationCommand(_licenseClient);
    }

    public IGetLicenseCommand GetLicenseCommand()
    {
        return new GetLicenseCommand(_licenseClient);
    }
}
