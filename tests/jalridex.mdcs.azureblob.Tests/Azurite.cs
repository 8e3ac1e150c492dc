using System.Runtime.CompilerServices;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.azureblob.Tests;

/// <summary>
/// The factory under test on the azurite blob server that .ci/servers.sh starts (https, AZURE_BLOB_ENDPOINT from
/// .ci/env.sh), signed in at the Graph stand-in's token endpoint (AZURE_BLOB_AUTHORITY_HOST) as its default app.
/// </summary>
internal static class Azurite
{
    [ModuleInitializer]
    internal static void SmallListingPages()
    {
        // Two blobs per listing page, so a listing of more blobs has to follow the continuation tokens.
        Environment.SetEnvironmentVariable("AZURE_BLOBS_PAGE_SIZE", "2");
        _ = AzureBlobSettings.ListResponsePageSize;
    }

    public static AzureBlobClientFactory Factory { get; } = new(new ManagedAesFactory());

    public static AzureBlobCredentials Credentials { get; } = new()
    {
        StorageAccount = "devstoreaccount1", TenantId = "local-tenant", ClientId = "local-client",
        ClientSecret = new ManagedAesFactory().CreateManagedAes().EncryptUtf8ToBase64("local-secret")
    };

    public static async Task<string> NewContainer(string prefix = "t")
    {
        var name = $"{prefix}{Guid.NewGuid():N}";
        await Factory.GetBlobServiceClient(Credentials).CreateBlobContainerAsync(name);
        return name;
    }
}
