/*
 * Clears move targets in other storages' remediation settings when the storage they point to was
 * deleted or had its source changed. The factory decides this up front: a delete always counts,
 * and an update counts only if the old and new sources serialize to different JSON. The command
 * then loads the storages that reference the target, resets each matching move config and writes
 * all their scan configs back in one call.
 */
using System.Text.Json;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IUpdateOtherStoragesCommand
    {
        Task Execute(CancellationToken cancellationToken = default);
    }

    internal sealed class UpdateOtherStoragesCommandFactory : IUpdateOtherStoragesCommandFactory
    {
        private readonly IStorageProvider _storageProvider;

        public UpdateOtherStoragesCommandFactory(IStorageProvider storageProvider) =>
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));

        /// <summary>
        /// Sources are serialized as object, so the properties of their runtime type are included.
        /// For example, two sources with the same fields but one differing value give unequal
        /// strings, and the command will run.
        /// </summary>
        public IUpdateOtherStoragesCommand CreateForUpdate(Storage oldStorage, Storage updatedStorage) =>
            new UpdateOtherStoragesCommand(_storageProvider, updatedStorage.Id,
                JsonSerializer.Serialize<object>(oldStorage.Source) != JsonSerializer.Serialize<object>(updatedStorage.Source));

        public IUpdateOtherStoragesCommand CreateForDelete(Storage deletedStorage) =>
            new UpdateOtherStoragesCommand(_storageProvider, deletedStorage.Id, true);
    }

    /// <summary>
    /// Storages that move files into a deleted storage, or into one whose source changed, lose that move target.
    /// </summary>
    internal sealed class UpdateOtherStoragesCommand : IUpdateOtherStoragesCommand
    {
        private readonly IStorageProvider _storageProvider;
        private readonly string _targetStorageId;
        private readonly bool _isTargetGone;

        public UpdateOtherStoragesCommand(IStorageProvider storageProvider, string targetStorageId, bool isTargetGone)
        {
            _storageProvider = storageProvider;
            _targetStorageId = targetStorageId;
            _isTargetGone = isTargetGone;
        }

        public async Task Execute(CancellationToken cancellationToken = default)
        {
            // Nothing to do when the target still exists with the same source, so no storage
            // lookup happens.
            if (!_isTargetGone)
            {
                return;
            }

            var storages = (await _storageProvider.GetAllWithMoveRemediationConfiguredWithStorageId(_targetStorageId, cancellationToken).ConfigureAwait(false)).ToList();
            // The loop changes configs held by the loaded storages. That is why the list is
            // materialized first and later passed to the update.
            foreach (var config in storages.Select(s => s.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig))
            {
                // Each of the three file outcomes is checked separately. Only the ones pointing at
                // the target are replaced with an empty config; the others are left as they are.
                if (config.SanitizedFileRemediationConfig?.MoveRemediationStorageConfig?.StorageId == _targetStorageId)
                    config.SanitizedFileRemediationConfig.MoveRemediationStorageConfig = new MoveRemediationStorageConfig();
                if (config.AllowedFileRemediationConfig?.MoveRemediationStorageConfig?.StorageId == _targetStorageId)
                    config.AllowedFileRemediationConfig.MoveRemediationStorageConfig = new MoveRemediationStorageConfig();
                if (config.BlockedFileRemediationConfig?.MoveRemediationStorageConfig?.StorageId == _targetStorageId)
                    config.BlockedFileRemediationConfig.MoveRemediationStorageConfig = new MoveRemediationStorageConfig();
            }

            // Skips the write when no storage referenced the target.
            if (storages.Count > 0)
            {
                await _storageProvider.UpdateScanConfigForMany(storages, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
