using System.Runtime.CompilerServices;
using jalridex.mdss.grpc.client;

namespace jalridex.mdss.discovery.smb.service;

/// <summary>
/// Lists the requested folder (the share path itself for a storage request): its files are
/// discovered here in batches, its subfolders go back to be discovered by their own requests.
/// </summary>
internal sealed class ObjectsRetriever : IObjectsRetriever
{
    private const int BatchSize = 1000;

    public async IAsyncEnumerable<(IEnumerable<SmbObject> SmbObjects, IEnumerable<string> SubFolders)> GetObjects(IGrpcDiscoveryClient client,
        DiscoveryInformation discoveryInformation, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var files = new List<SmbObject>();
        var subFolders = new List<string>();
        await foreach (var smbObject in client.ListFolder(discoveryInformation.GetPrefix(), cancellationToken).ConfigureAwait(false))
        {
            if (smbObject.ObjectTypeStat == ObjectTypeStat.Folder)
            {
                subFolders.Add(smbObject.Path);
                continue;
            }

            files.Add(smbObject);
            if (files.Count == BatchSize)
            {
                yield return (files, []);
                files = [];
            }
        }

        yield return (files, subFolders);
    }
}
