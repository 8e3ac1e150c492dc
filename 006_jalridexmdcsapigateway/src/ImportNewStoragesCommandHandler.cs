/*
 * Checks whether an imported storage can be added, without saving it. The first check looks for a
 * storage with the same Id through the storage provider. The second check, run only when the first
 * finds none, asks a storage identity query whether a storage with the same name exists. Each
 * rejection is logged through Serilog with the storage's log template and reported as a distinct
 * result.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using Serilog;

namespace jalridex.mdcs.api.gateway;

internal sealed class ImportNewStoragesCommandHandler : IRequestHandler<ImportNewStoragesRequest, ImportNewStoragesResponse>
{
    private readonly IStorageProvider _storageProvider;
    private readonly IStorageIdentityQueryFactory _storageIdentityQueryFactory;

    public ImportNewStoragesCommandHandler(IStorageProvider storageProvider, IStorageIdentityQueryFactory storageIdentityQueryFactory)
    {
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _storageIdentityQueryFactory = storageIdentityQueryFactory ?? throw new ArgumentNullException(nameof(storageIdentityQueryFactory));
    }

    public async Task<ImportNewStoragesResponse> Handle(ImportNewStoragesRequest request, CancellationToken cancellationToken)
    {
        // Cancellation is checked once here; the token is then passed to both database checks.
        cancellationToken.ThrowIfCancellationRequested();

        Storage importedStorage = request.ImportedStorage;

        // The template holds placeholders and DataObjects holds their values, so each log call
        // below builds its message template by concatenating fixed text around Template.
        TemplateLog templateLog = new TemplateLog(importedStorage.GetLogInfo());

        // The Id check comes first, so a storage whose Id and name both match is reported as
        // StorageExists, not SameStorageName.
        if (await IsStorageAlreadyInDatabase(importedStorage, cancellationToken).ConfigureAwait(false))
        {
            Log.Error("Storage " + templateLog.Template + " already exists", templateLog.DataObjects);

            return new ImportNewStoragesResponse { StorageResult = ImportNewStoragesResponse.ImportedStorageResult.StorageExists };
        }

        // Reached only when no storage has this Id; a true result means another storage already
        // holds the same name.
        bool storageWithName = await _storageIdentityQueryFactory.Create(importedStorage).CheckStorageAlreadyExists(cancellationToken).ConfigureAwait(false);
        if (storageWithName)
        {
            Log.Error("Storage " + templateLog.Template + " has the same name as an existing storage", templateLog.DataObjects);

            return new ImportNewStoragesResponse { StorageResult = ImportNewStoragesResponse.ImportedStorageResult.SameStorageName };
        }

        return new ImportNewStoragesResponse { StorageResult = ImportNewStoragesResponse.ImportedStorageResult.Success };
    }

    /// <summary>
    /// Returns true when a lookup of the imported storage's Id returns any stored storage.
    /// </summary>
    private async Task<bool> IsStorageAlreadyInDatabase(Storage importedStorage, CancellationToken cancellationToken)
    {
        Storage? storageFromDb = await _storageProvider.GetById(importedStorage.Id, cancellationToken).ConfigureAwait(false);

        return storageFromDb is not null;
    }
}
