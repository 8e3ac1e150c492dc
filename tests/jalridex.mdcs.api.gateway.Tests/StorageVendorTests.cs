/*
 * Checks each vendor's add and amend routes. An add with working storage details passes the
 * storage test and is then refused by the licence, while bad details fail earlier with a
 * vendor-specific key. SMB amends are also tested against the share and must stay on the SMB
 * route.
 */
using System.Net;
using System.Net.Http.Json;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using Xunit;

namespace jalridex.mdcs.api.gateway.Tests;

/// <summary>
/// Each vendor's add is tested against its storage (samba, the Box SDK replacement, the Graph stand-in, azurite with the
/// Graph stand-in's tokens) before the licence, which refuses every new user, is asked.
/// </summary>
[Collection(nameof(GatewayCollection))]
public sealed class StorageVendorTests(GatewayFixture fixture)
{
    /// <summary>
    /// Fixed GUID-shaped ids used where the OneDrive and Azure Blob credentials are expected to
    /// fail.
    /// </summary>
    private const string Guid = "11111111-2222-3333-4444-555555555555";
    // The Graph stand-in's app with GUID ids (its token endpoint signs in to azurite).
    private const string AppTenant = "00000000-0000-0000-0000-000000000001", AppClient = "00000000-0000-0000-0000-000000000002";

    /// <summary>
    /// Reads the responseKey property from a JSON error response.
    /// </summary>
    private static async Task<string?> KeyOf(HttpResponseMessage response) =>
        (await response.JsonAsync()).GetProperty("responseKey").GetString();

    [Fact]
    public async Task Vendor_Adds_Answer_As_Their_Storage_And_The_Licence_Say()
    {
        StorageSeed.UseLicenseService();
        var client = await fixture.AdminClientAsync();
        const string refused = "REST_API_MSG_ADD_STORAGE_FAILED_USER_LIMIT_EXCEEDED";

        // The first SMB add uses the new folder and reaches the licence refusal. The second passes
        // "wrong" as its second argument and fails the storage test instead.
        var folder = StorageSeed.NewShareFolder();
        Assert.Equal(refused, await KeyOf(await client.PostAsJsonAsync("/api/storage/smb", StorageSeed.Smb(folder, folder: folder))));
        Assert.Equal("REST_API_MSG_TEST_STORAGE_FAILED",
            await KeyOf(await client.PostAsJsonAsync("/api/storage/smb", StorageSeed.Smb(folder, "wrong", folder))));

        // Box takes a multipart form: a Name field and a Credentials file named config.json. The
        // raw string uses $$$, so only triple braces interpolate the unique client and enterprise
        // ids, and single braces stay literal JSON.
        var box = new MultipartFormDataContent
        {
            { new StringContent(StorageSeed.Unique("box")), "Name" },
            { new StringContent($$$"""{"boxAppSettings":{"clientID":"{{{StorageSeed.Unique("c")}}}","clientSecret":"s","appAuth":{"publicKeyID":"k","privateKey":"p","passphrase":"x"}},"enterpriseID":"{{{StorageSeed.Unique("e")}}}"}"""), "Credentials", "config.json" }
        };
        Assert.Equal(refused, await KeyOf(await client.PostAsync("/api/storage/box", box)));

        var oneDrive = await client.PostAsJsonAsync("/api/storage/onedrive",
            new { Name = StorageSeed.Unique("od"), TenantId = Guid, ClientId = Guid, ClientSecret = "not-an-app", Group = "" });
        Assert.Equal(HttpStatusCode.BadRequest, oneDrive.StatusCode);
        // Either key is accepted for the OneDrive failure.
        Assert.Contains(await KeyOf(oneDrive), new[] { "REST_API_MSG_FAILED_INVALID_CREDENTIALS", "REST_API_MSG_AN_ERROR_OCCURRED" });
        // Azure Blob with the fixed GUIDs fails authentication with its own invalid-credentials
        // key.
        Assert.Equal("REST_API_MSG_AZURE_BLOB_AUTHENTICATION_FAILED_INVALID_CREDENTIALS", await KeyOf(await client.PostAsJsonAsync("/api/storage/azureblob",
            new { Name = StorageSeed.Unique("ab"), TenantId = Guid, StorageAccount = "devstoreaccount1", ClientId = Guid, ClientSecret = "s", Container = "c1" })));
        var container = StorageSeed.Unique("c");
        // A fresh container is created straight in devstoreaccount1. The client secret is passed
        // encrypted through ManagedAes, as the credentials object expects. The add below then
        // points at this container with the app's tenant and client ids, so it gets past
        // authentication and reaches the licence.
        await new AzureBlobClientFactory(new ManagedAesFactory()).GetBlobServiceClient(new AzureBlobCredentials
        {
            StorageAccount = "devstoreaccount1", TenantId = "local-tenant", ClientId = "local-client",
            ClientSecret = new ManagedAesFactory().CreateManagedAes().EncryptUtf8ToBase64("local-secret")
        }).CreateBlobContainerAsync(container);
        Assert.Equal(refused, await KeyOf(await client.PostAsJsonAsync("/api/storage/azureblob", new
        {
            Name = StorageSeed.Unique("ab"), TenantId = AppTenant, StorageAccount = "devstoreaccount1", ClientId = AppClient, ClientSecret = "local-secret", Container = container
        })));
    }

    [Fact]
    public async Task Smb_Amend_Is_Tested_Against_The_Share_And_Kept_To_Its_Type()
    {
        var client = await fixture.AdminClientAsync();
        var name = StorageSeed.Unique("smb");
        // AddSmbAsync creates a working SMB record to amend.
        var id = await StorageSeed.AddSmbAsync(fixture, name);

        // The amend is tested against the share before it is stored.
        var amend = await client.PatchAsJsonAsync($"/api/storage/smb/{id}", StorageSeed.Smb(name + "-x"));
        Assert.True(amend.IsSuccessStatusCode, await amend.Content.ReadAsStringAsync());
        Assert.Contains(name + "-x", await client.GetStringAsync($"/api/storage/{id}"));

        // An amend with "wrong" as the second argument fails the share test with 400.
        var failing = await client.PatchAsJsonAsync($"/api/storage/smb/{id}", StorageSeed.Smb(name, "wrong"));
        Assert.Equal(HttpStatusCode.BadRequest, failing.StatusCode);
        // An SMB id sent to the S3 amend route is refused.
        var wrongType = await client.PatchAsJsonAsync($"/api/storage/amazons3/{id}", StorageSeed.S3(name));
        Assert.Equal(HttpStatusCode.BadRequest, wrongType.StatusCode);
        // The name still ends in "-x", showing that neither refused amend changed the record.
        Assert.Contains(name + "-x", await client.GetStringAsync($"/api/storage/{id}"));
    }
}
