/*
 * Holds one vendor's license check outcome, whether its users were counted, and the vendor it
 * belongs to.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.license.service;

internal sealed class StorageLicenseValidation
{
    public LicenseValidationResponse.Types.StorageLicenseResult? StorageLicenseResult { get; init; }

    public bool AreUsersFetchedSuccessfully { get; init; }

    public StorageVendorType StorageVendorType { get; init; }
}
