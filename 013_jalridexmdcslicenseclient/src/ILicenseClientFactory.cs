/*
 * Hands out the two gRPC clients used to call the licensing services.
 */
namespace jalridex.mdcs.license.client
{
    public interface ILicenseClientFactory
    {
        Licensing.LicensingClient CreateLicensingClient();
        StorageLicensing.StorageLicensingClient CreateStoragesClient();
    }
}
