/*
 * Builds the body of the blocked-file notification email from an ObjectPostProcessedEvent.
 * CreateEmailTemplate loads the file by the event's ObjectId and resolves the source storage. For
 * moved files only, it also resolves the destination storage named in the source storage's
 * remediation config. It turns these into merge fields and passes them, with two icon fields, to
 * the template builder under the name "BlockedFile". Failed storage lookups are logged and become
 * empty text, while a missing file or a template failure ends in
 * FailedToCreateEmailTemplateException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdcs.smtp;
using jalridex.mdss.eventbus.common;
using File = jalridex.mdcs.models.File;
using jalridex.mdss.remediations.service;
using ILogger = Serilog.ILogger;
using Log = Serilog.Log;

namespace jalridex.mdcs.notification.service
{
    /// <inheritdoc cref="EmailBuilderService"/>
    internal sealed class BlockedFileEmailBuilder : EmailBuilderService
    {
        private readonly IStorageProvider _storageProvider;
        private readonly IFileProvider _fileProvider;
        private readonly IEmailTemplateBuilder _emailTemplateBuilder;

        public BlockedFileEmailBuilder(
            IStorageProvider storageProvider,
            IFileProvider fileProvider,
            IEmailTemplateBuilder emailTemplateBuilder)
        {
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
            _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
            _emailTemplateBuilder = emailTemplateBuilder ?? throw new ArgumentNullException(nameof(emailTemplateBuilder));
        }

        /// <inheritdoc cref="EmailBuilderService.CreateEmailTemplate"/>
        protected override async Task<MimeEntity> CreateEmailTemplate(EventBusInternalMessage eventBusInternalMessage, string hostName, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The cast throws InvalidCastException for any other message type, so only
            // post-processed object events can be routed here.
            var blockedObjectEvent = (ObjectPostProcessedEvent)eventBusInternalMessage;

            var blockedFile = await _fileProvider.GetById(blockedObjectEvent.ObjectId, cancellationToken).ConfigureAwait(false);
            // Without the file there is nothing to describe, so this lookup failure aborts the
            // build; the storage misses below only blank out text.
            if (blockedFile is null)
            {
                throw new FailedToCreateEmailTemplateException($"BlockedFileEmailBuilder: Failed to find object with ID {blockedObjectEvent.ObjectId}");
            }

            var sourceStorage = await GetStorage(blockedObjectEvent.SourceStorageId, cancellationToken).ConfigureAwait(false);

            var sourceStorageDetails = GetStorageDetails(sourceStorage, blockedFile, cancellationToken);

            var destinationStorageDetails = await GetDestinationStorageDetails(blockedFile, sourceStorage, cancellationToken).ConfigureAwait(false);

            var mergeFields = GenerateMergeFields(blockedFile, sourceStorageDetails, destinationStorageDetails);

            // Any exception from the template builder is rewrapped with just its message, so
            // callers see one exception type but lose the original stack and inner exception.
            try
            {
                return _emailTemplateBuilder.CreateEmailTemplate(
                    "BlockedFile",
                    mergeFields,
                    new List<MergeField> { MergeFieldIconFactory.Logo, MergeFieldIconFactory.TopImage });
            }
            catch (Exception e)
            {
                throw new FailedToCreateEmailTemplateException(e.Message);
            }
        }

        /// <summary>
        /// For a storage with type name X and name Y this yields "X storage (Storage Name: Y)", and
        /// a null StorageType leaves the type part blank. A null storage is logged with the file's
        /// log info and yields an empty string.
        /// </summary>
        private static string GetStorageDetails(Storage storage, FileBase blockedFile, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (storage is not null)
            {
                return $"{storage.StorageType?.Name} storage (Storage Name: {storage.Name})";
            }

            var logInfo = blockedFile.GetLogInfo();
            Log.Error($"BlockedFileEmailBuilder: Failed to find storage when sending notification for moved blocked object {logInfo}");

            return string.Empty;
        }

        private async Task<string> GetDestinationStorageDetails(
            File blockedFile,
            Storage sourceStorage,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // This notification refers only to moved blocked object
            if (blockedFile.Remediation?.IsMoved != true || sourceStorage is null)
            {
                // Deleted or untouched files, and files whose source storage was not found, get no
                // destination text; the null check also keeps GetDestinationStorageId from reading
                // a null storage.
                return string.Empty;
            }

            var destinationStorageId = GetDestinationStorageId(sourceStorage);

            // A blank destination id makes GetStorage log and return null, which GetStorageDetails
            // then logs again and turns into an empty string.
            var destinationStorage = await GetStorage(destinationStorageId, cancellationToken).ConfigureAwait(false);

            return GetStorageDetails(destinationStorage, blockedFile, cancellationToken);
        }

        private async Task<Storage> GetStorage(string storageId, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (!string.IsNullOrWhiteSpace(storageId))
                return await _storageProvider.GetById(storageId, cancellationToken).ConfigureAwait(false);

            Log.Error("BlockedFileEmailBuilder: Failed to get storage details when sending blocked object notifications");
            return null;

        }

        private static IEnumerable<MergeField> GenerateMergeFields(
            File blockedFile,
            string sourceStorageLocationDetails,
            string destinationStorageLocationDetails)
        {
            var remediationDetails = GetBlockedFileRemediationDetails(blockedFile, sourceStorageLocationDetails, destinationStorageLocationDetails);

            // A blank value or a null anywhere along this chain falls back to "Unknown reason".
            var blockedReason = !string.IsNullOrWhiteSpace(blockedFile.ScanResult?.ProcessInfo?.BlockedReason)
                ? blockedFile.ScanResult.ProcessInfo.BlockedReason
                : "Unknown reason";

            var fileOwner = blockedFile.FileOwner;

            return new List<MergeField>
            {
                MergeFieldFactory.FileName(blockedFile.Name),
                MergeFieldFactory.FileOwnerDetails(GetFileOwnerDetails(fileOwner)),
                MergeFieldFactory.FilePath(blockedFile.Path),
                MergeFieldFactory.SourceStorageDetails(sourceStorageLocationDetails),
                MergeFieldFactory.BlockedReason(blockedReason),
                MergeFieldFactory.RemediationDetails(remediationDetails)
            };
        }
        
        private static string GetBlockedFileRemediationDetails(
            File blockedFile, 
            string sourceStorageDetails, 
            string destinationStorageDetails)
        {

            // IsMoved is tested first, so a file flagged both moved and deleted is described as
            // moved. A file with neither flag, or with no Remediation, gets an empty string; empty
            // storage text still renders the sentence, only with a gap.
            if (blockedFile.Remediation?.IsMoved == true)
                return
                    $"The file has been moved due to remediation configured for the {sourceStorageDetails} to: {destinationStorageDetails}.";
            if (blockedFile.Remediation?.IsDeleted == true)
                return $"The file has been deleted due to remediation configured for the {sourceStorageDetails}.";

            return string.Empty;
        }

        private static string GetFileOwnerDetails(FileOwner objectOwner)
        {
            // Returns ", Owned by: {FullName}" with its leading comma and space, or an empty
            // string when the owner or the name is missing or blank.
            return !string.IsNullOrWhiteSpace(objectOwner?.FullName) ? $", Owned by: {objectOwner.FullName}" : string.Empty;
        }

        private static string GetDestinationStorageId(Storage sourceStorage)
        {
            // Follows the source storage's configuration down to the id of the storage that
            // blocked files are moved to; callers reach this only for moved files whose source
            // storage exists.
            return sourceStorage.ScanConfig
                .PostActionsScanConfig
                .MoveDeleteRemediationConfig
                .BlockedFileRemediationConfig
                .MoveRemediationStorageConfig.StorageId;
        }
    }
}
