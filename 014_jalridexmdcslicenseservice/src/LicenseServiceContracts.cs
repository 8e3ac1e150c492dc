/*
 * Contracts and small implementations shared by the licensing services: licence signature checks
 * and parsing, deployment ids, user counting per storage, and the stored licence.
 * UserRetrieverFactory maps a storage to the retriever that counts its users. LicenseProvider
 * keeps the activated licence in one MongoDB collection and reads and writes it with an empty
 * filter.
 */
using jalridex.mdcs.box;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using MongoDB.Driver;

namespace jalridex.mdcs.license.service;

public interface ILicenseWrapper
{
    /// <summary>
    /// LicensingService sends only the first of these ids to the activation server, but accepts a
    /// licence whose deployment id matches any of them.
    /// </summary>
    IEnumerable<string> GetPossibleDeploymentIds();
    Task<bool> IsSignatureValid(string licenseContent, CancellationToken cancellationToken);
    /// <summary>
    /// LicensingService reads the keys deployment, expiration, product_id and product_name from
    /// this map; a key that is absent comes back as null through GetValueOrDefault.
    /// </summary>
    Dictionary<string, string> ParseYaml(string licenseContent);
}

public interface ILicenseWrapperLibrary
{
    string GetDeploymentId(string productId);
}

public interface ILicenseWrapperFactory
{
    ILicenseWrapperLibrary CreateLicenseWrapper();
}

internal sealed partial class WindowsLicenseWrapper
{
    /// <summary>
    /// In this part of the class every call throws PlatformNotSupportedException, whatever the
    /// product id.
    /// </summary>
    public string GetDeploymentId(string productId) =>
        throw new PlatformNotSupportedException("The native licence library exists only on Windows.");
}

public static class LicenseServiceUtil
{
    /// <summary>Product id named in LicenseWrapper's mdklicense example.</summary>
    public static readonly IReadOnlyList<string> ProductIds = ["e78d8c31-1309-411a-a337-09a40d478bf8"];
}

public interface IUserLicenser
{
    Task<LicenseValidationResponse> Check(ActivationLicense license, CancellationToken cancellationToken = default);
    Task<CountUsersResponse> CountUsersInStorage(Storage storage, CancellationToken cancellationToken = default);
    /// <summary>
    /// Called with no vendor type after activation and deactivation, and with one vendor type on a
    /// storage refresh.
    /// </summary>
    Task InvalidateCache(StorageVendorType? storageVendorType = null, CancellationToken cancellationToken = default);
}

public interface IUserRetriever
{
    Task<long> RetrieveUsersCount(CancellationToken cancellationToken);
}

public interface IUserRetrieverFactory
{
    IUserRetriever Create(Storage storage);
}

public sealed class UserRetrieverException(string message, Exception? innerException = null)
    : Exception(message, innerException);

public sealed class UserRetrieverFactory(IBoxClientFactory boxClientFactory, IBoxRequestsFactory boxRequestsFactory)
    : IUserRetrieverFactory
{
    /// <summary>
    /// Arms are tried top to bottom against the storage's runtime type, and only the Box arm passes
    /// the clients and the storage itself. Any type not listed, such as OneDriveStorage, falls to
    /// AmazonUserRetriever. A null storage does too, because the discard pattern matches null.
    /// </summary>
    public IUserRetriever Create(Storage storage) => storage switch
    {
        BoxStorage box => new BoxUserRetriever(boxClientFactory, boxRequestsFactory, box),
        AzureBlobStorage => new AzureBlobUserRetriever(),
        AzureFilesStorage => new AzureFilesUserRetriever(),
        AlibabaCloudStorage => new AlibabaCloudUserRetriever(),
        GoogleCloudStorage => new GoogleCloudUserRetriever(),
        _ => new AmazonUserRetriever()
    };
}

public interface IStorageCustomQuery
{
    IEnumerable<Storage> GetDistinctStorages(IEnumerable<Storage> storages);
    Task<bool> CheckStorageAlreadyExists(Storage storage, CancellationToken cancellationToken = default);
}

public interface IStorageQueryFactory
{
    IStorageCustomQuery Create(StorageVendorType storageVendorType);
}

public interface ILicenseProvider
{
    Task<ActivationLicense?> Get(CancellationToken cancellationToken = default);
    Task<bool> Save(ActivationLicense license, CancellationToken cancellationToken = default);
    Task<bool> Delete(CancellationToken cancellationToken = default);
}

/// <summary>The one activated licence, kept in MongoDB.</summary>
public sealed class LicenseProvider(IDatabase database) : ILicenseProvider
{
    private const string LicenseCollectionName = "licenses";

    public async Task<ActivationLicense?> Get(CancellationToken cancellationToken = default) =>
        await database.GetFirst<ActivationLicense>(LicenseCollectionName, cancellationToken).ConfigureAwait(false);

    /// <summary>
    /// The empty filter does not tell one licence from another, so Get, Save and Delete all act on
    /// whichever licence is stored.
    /// </summary>
    public Task<bool> Save(ActivationLicense license, CancellationToken cancellationToken = default) =>
        database.UpsertOne(Builders<ActivationLicense>.Filter.Empty, license, LicenseCollectionName, cancellationToken);

    /// <summary>
    /// LicensingService.Deactivation reads false as having no licence to remove.
    /// </summary>
    public Task<bool> Delete(CancellationToken cancellationToken = default) =>
        database.DeleteOne(Builders<ActivationLicense>.Filter.Empty, LicenseCollectionName, cancellationToken);
}
