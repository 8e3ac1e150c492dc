/*
 * Answers the storages service's RPCs for SMB shares by rebuilding an SmbStorageMessage from its
 * name, source and credentials, and by listing the share's top level through the SMB agent.
 * EnumerateContent opens a discovery client, has ObjectsRetriever list the share path, and
 * flattens its file batches and subfolders into id and name pairs.
 */
using jalridex.mdss.grpc.client;
using Newtonsoft.Json.Linq;

namespace jalridex.mdss.discovery.smb.service;

/// <summary>
/// Answers the storages service's per-protocol RPCs for SMB shares (see <see cref="StoragesRpcService"/>).
/// </summary>
internal sealed class StorageRequestsHandler(EventBusService eventBusService, ITestStorageConnectionService testStorageConnectionService,
    IGrpcClientFactory grpcClientFactory, IObjectsRetriever objectsRetriever)
    : StoragesRpcService(eventBusService, testStorageConnectionService, StorageProtocolType.Smb, 0)
{
    /// <summary>
    /// The source and credentials texts are wrapped into the JSON shapes that
    /// SmbStorageMessage.Read parses.
    /// </summary>
    protected override StorageMessage? Read(string name, string source, string credentials) =>
        SmbStorageMessage.Read(new JObject { ["Name"] = name, ["Source"] = source }.ToString(), new JObject { ["Id"] = string.Empty, ["Credentials"] = credentials }.ToString());

    /// <summary>
    /// The files and subfolders at the top of the share, through the SMB agent.
    /// </summary>
    protected override async Task<IEnumerable<(string Id, string Name)>?> EnumerateContent(StorageMessage storage, CancellationToken cancellationToken)
    {
        var smbStorage = (SmbStorageMessage)storage;
        // The client is disposed only after the listing has been read to its end.
        await using var client = grpcClientFactory.CreateGrpcDiscoveryClient(smbStorage.GrpcCredentials, smbStorage.GrpcSource);
        var content = new List<(string, string)>();
        await foreach (var (files, folders) in objectsRetriever.GetObjects(client, new StorageDiscoveryInformation(), cancellationToken).ConfigureAwait(false))
        {
            // A folder's name is its last path segment after trailing slashes are trimmed, so
            // "docs/reports/" gives "reports"; only the final batch carries folders.
            content.AddRange(files.Select(f => (f.Path, f.Name)).Concat(folders.Select(f => (f, f.TrimEnd('/').Split('/')[^1]))));
        }

        return content;
    }
}
