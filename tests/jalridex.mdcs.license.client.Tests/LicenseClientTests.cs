/*
 * Tests LicenseClient and the storage request converters without a running server. A
 * LicensingClient subclass records the request it gets and fails it with NotFound. A small factory
 * hands that same instance to LicenseClient, so a test can check both the result and what was
 * sent.
 */
using Grpc.Core;
using jalridex.mdcs.license.client;
using jalridex.mdcs.models;
using Xunit;

namespace jalridex.mdcs.license.client.Tests;

public class LicenseClientTests
{
    private sealed class NotFoundLicensingClient : Licensing.LicensingClient
    {
        /// <summary>
        /// Holds the request passed to GetLicenseAsync; it stays null until the client calls it.
        /// </summary>
        public GetLicenseRequest Sent { get; private set; }

        public override AsyncUnaryCall<LicenseResponse> GetLicenseAsync(GetLicenseRequest request, Metadata headers = null,
            DateTime? deadline = null, CancellationToken cancellationToken = default)
        {
            Sent = request;
            // The method throws directly instead of returning a faulted call, so the client gets
            // the NotFound error as soon as it makes the call.
            throw new RpcException(new Status(StatusCode.NotFound, "no licence"));
        }
    }

    private sealed class Factory(Licensing.LicensingClient client) : ILicenseClientFactory
    {
        public Licensing.LicensingClient CreateLicensingClient() => client;
        /// <summary>
        /// Any use of the storage client throws, so these tests fail if LicenseClient calls it.
        /// </summary>
        public StorageLicensing.StorageLicensingClient CreateStoragesClient() => throw new NotSupportedException();
    }

    [Fact]
    public async Task GetLicense_ServiceHasNoLicence_ReturnsNullForTheEmptyTenant()
    {
        var grpcClient = new NotFoundLicensingClient();

        var license = await new LicenseClient(new Factory(grpcClient)).GetLicense();

        Assert.Null(license);
        // GetLicense is called without a tenant, and the request it sends is expected to carry an
        // empty TenantId.
        Assert.Equal(string.Empty, grpcClient.Sent.TenantId);
    }

    [Fact]
    public void BoxStorage_BecomesBoxCountRequestWithItsVendorAndEmptyOptionalFields()
    {
        var storage = new BoxStorage
        {
            StorageCredentials = new BoxCredentials
            {
                ClientId = "id", ClientSecret = "secret", EnterpriseId = "ent", PrivateKey = "key",
                JwtPrivateKeyPassword = "pw", JwtPublicKeyId = "pub"
            },
            Source = new BoxSource { FolderPath = "/docs" }
        };

        var request = new StorageToCountUsersForNewStorageRequestFactory()
            .CreateStorageToCountUsersForNewStorageRequestConverter(storage.StorageType).Convert(storage);

        Assert.Equal(StorageVendorTypeMessage.Box, request.StorageVendorType);
        Assert.Equal("ent", request.BoxStorage.BoxCredentials.EnterpriseId);
        // UserId and Name are never set. Unset protobuf string fields read as empty strings, not
        // null.
        Assert.Equal(("/docs", "", ""), (request.BoxStorage.BoxSource.FolderPath, request.BoxStorage.BoxSource.UserId, request.Name));
    }

    [Fact]
    public void UnknownProtocol_HasNoConverter()
    {
        var storageType = new BoxStorage().StorageType;
        // Replaces the protocol with a value cast from an integer. The factory is expected to
        // throw for it rather than return a converter.
        storageType.ProtocolType = (StorageProtocolType)99;

        Assert.Throws<ArgumentOutOfRangeException>(() =>
            new StorageToCountUsersForNewStorageRequestFactory().CreateStorageToCountUsersForNewStorageRequestConverter(storageType));
    }
}
