/*
 * Decides whether an Azure Files storage would duplicate one already saved. It loads every saved
 * storage from the provider and reports a clash when any has the same name or, among Azure Files
 * SDK storages, the same location as judged by the equality comparer. A storage with a blank Id
 * counts as being added and is checked against all saved storages. A storage that has an Id is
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

internal sealed class AzureFilesStorageIdentityQuery : IStorageIdentityQuery
{
    private readonly IStorageProvider _storageProvider;
    private readonly AzureFilesStorage _azureFilesStorage;

    public AzureFilesStorageIdentityQuery(IStorageProvider storageProvider, AzureFilesStorage storage)
    {
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _azureFilesStorage = storage ?? throw new ArgumentNullException(nameof(storage));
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
        var savedStoragesExceptCurrentStorage = savedStorages.Where(e => !string.Equals(e.Id, _azureFilesStorage.Id)).ToList();
        return savedStoragesExceptCurrentStorage.Any(HasSameName)
            || HasSameLocation(savedStoragesExceptCurrentStorage);
    }

    private bool IsAnAddStorageAction()
    {
        return _azureFilesStorage.Id.IsNullOrWhiteSpace();
    }

    private bool HasSameLocation(System.Collections.Generic.IEnumerable<Storage> storages)
    {
        // Cast relies on every storage with the Azure Files SDK protocol being an
        // AzureFilesStorage; any other type makes Cast throw InvalidCastException.
        return storages
            .Where(e => e.StorageType.ProtocolType == StorageProtocolType.AzureFilesSdk)
            .Cast<AzureFilesStorage>()
            .Any(e => new AzureFilesStorageEqualityComparer().Equals(e, _azureFilesStorage));
    }

    private bool HasSameName(Storage storage)
    {
        // Names compare ordinally and case-sensitively, so "Share" and "share" do not clash.
        return string.Equals(storage.Name, _azureFilesStorage.Name);
    }
}
