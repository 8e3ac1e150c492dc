using jalridex.mdcs.common;
using jalridex.mdss.googlecloud;
using Newtonsoft.Json.Linq;

namespace jalridex.mdss.discovery.googlecloud.service;

/// <summary>
/// Answers the storages service's (060) per-protocol RPCs for GoogleCloudSdk storages (create, edit, test connection, uniqueness)
/// through 029's StoragesRpcService, testing the storage it sends with this worker's connection test.
/// </summary>
internal sealed class StorageRequestsHandler(EventBusService eventBusService, ITestStorageConnectionService testStorageConnectionService,
    IGoogleCloudClientFactory clientFactory, IObjectsRetriever objectsRetriever)
    : StoragesRpcService(eventBusService, testStorageConnectionService, StorageProtocolType.GoogleCloudSdk, 2)
{
    protected override StorageMessage? Read(string name, string source, string credentials) =>
        JsonParser<GoogleCloudSourceMessage>.Deserialize(source) is { } sourceMessage && JsonParser<GoogleCloudCredentialsMessage>.Deserialize(credentials) is { } credentialsMessage
            ? new GoogleCloudStorageMessage(name, sourceMessage, credentialsMessage)
            : null;

    /// <summary>
    /// The objects and folders of the storage's bucket folder.
    /// </summary>
    protected override async Task<IEnumerable<(string Id, string Name)>?> EnumerateContent(StorageMessage storage, CancellationToken cancellationToken)
    {
        var googleStorage = (GoogleCloudStorageMessage)storage;
        using var client = await clientFactory.CreateGoogleCloudClient(googleStorage.GoogleCloudStorageCredentials, cancellationToken).ConfigureAwait(false);
        var content = new List<(string, string)>();
        await foreach (var (objects, folders) in objectsRetriever.GetObjectsRecursive(client, googleStorage, new StorageDiscoveryInformation(), cancellationToken).ConfigureAwait(false))
        {
            content.AddRange(objects.Select(o => (o.Name, o.Name.Split('/')[^1])).Concat(folders.Select(f => (f, f.TrimEnd('/').Split('/')[^1]))));
        }

        return content;
    }

    /// <summary>
    /// The buckets of the service account's project.
    /// </summary>
    protected override async Task<IEnumerable<string>?> EnumerateSources(string credentials, CancellationToken cancellationToken)
    {
        var credentialsMessage = JsonParser<GoogleCloudCredentialsMessage>.Deserialize(credentials);
        var projectId = (string?)JObject.Parse(credentialsMessage.Json ?? "{}")["project_id"] ?? throw new ArgumentException("The credentials name no project");
        using var client = await clientFactory.CreateGoogleCloudClient(credentialsMessage, cancellationToken).ConfigureAwait(false);
        var buckets = new List<string>();
        await foreach (var bucket in client.ListBucketsAsync(projectId).WithCancellation(cancellationToken).ConfigureAwait(false))
        {
            buckets.Add(bucket.Name);
        }

        return buckets;
    }

    /// <summary>
    /// A storage on the whole bucket.
    /// </summary>
    protected override string? UnitSource(string unit) => JsonParser<GoogleCloudSourceMessage>.Serialize(new GoogleCloudSourceMessage { BucketName = unit });
}
