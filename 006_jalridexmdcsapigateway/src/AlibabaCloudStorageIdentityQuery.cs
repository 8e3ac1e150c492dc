/*
 * Decides whether an Alibaba Cloud storage would duplicate one already saved. It loads every saved
 * storage from the provider and reports a clash when any has the same name or, among Alibaba Cloud
 * SDK storages, the same location as judged by the equality comparer. A storage with a blank Id
 * counts as being added and is compared against all saved storages. A storage that has an Id is
 * being edited, so its own saved record is removed from the list first.
 */
namespace jalridex.mdcs.api.gateway;

using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

internal sealed class AlibabaCloudStorageIdentityQuery : IStorageIdentityQuery
{
    private readonly IStorageProvider _storageProvider;
    private readonly AlibabaCloudStorage _alibabaCloudStorage;

    public AlibabaCloudStorageIdentityQuery(IStorageProvider storageProvider, AlibabaCloudStorage storage)
    {
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _alibabaCloudStorage = storage ?? throw new ArgumentNullException(nameof(storage));
    }

    public async Task<bool> CheckStorageAlreadyExists(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var savedStorages = (await _storageProvider.GetAll(cancellationToken).ConfigureAwait(false))
            .ToList();

        if (IsAnAddStorageAction())
        {
            return savedStorages.Any(HasSameName)
                || HasSameLocation(savedStorages);
        }

        // Without this filter an edited storage would clash with its own saved copy whenever its
        // name or location is unchanged.
        var savedStoragesExceptCurrentStorage = savedStorages.Where(e => !string.Equals(e.Id, _alibabaCloudStorage.Id)).ToList();
        return savedStoragesExceptCurrentStorage.Any(HasSameName)
            || HasSameLocation(savedStoragesExceptCurrentStorage);
    }

    private bool IsAnAddStorageAction()
    {
        return _alibabaCloudStorage.Id.IsNullOrWhiteSpace();
    }

    private bool HasSameLocation(System.Collections.Generic.IEnumerable<Storage> storages)
    {
        // Cast relies on every storage with the Alibaba Cloud SDK protocol being an
        // AlibabaCloudStorage; any other type makes Cast throw InvalidCastException.
        return storages
            .Where(e => e.StorageType.ProtocolType == StorageProtocolType.AlibabaCloudSdk)
            .Cast<AlibabaCloudStorage>()
            .Any(e => new AlibabaCloudStorageEqualityComparer().Equals(e, _alibabaCloudStorage));
    }

    private bool HasSameName(Storage storage)
    {
        // Names compare ordinally and case-sensitively, so "Data" and "data" do not clash.
        return string.Equals(storage.Name, _alibabaCloudStorage.Name);
    }
}
