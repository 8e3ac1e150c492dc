/*
 * Replaces a scanned original file with its sanitized (cdr) content and then keeps, encrypts or
 * deletes the original, as the source storage's scan config says. SanitizeFile drives the flow in
 * a fixed order: pick the destination storage, rename the original aside if the sanitized file
 * would take its name, store a cdr file mapping, upload the sanitized content, update the file
 * record and mapping, copy metadata, then handle the original. PostActionData.File is changed
 * along the way by the rename and encryption steps, so each later step sees the original's current
 * name, path and hash. Storage, rename, upload, delete and mapping-add failures surface as
 * SanitizationException, while metadata copy failures are only logged.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using MongoDB.Bson;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.file.operations;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.post.actions.service
{
    /// <summary>
    /// Holds no per-call state beyond its readonly collaborators; each SanitizeFile call works
    /// through the PostActionData passed to it.
    /// </summary>
    internal sealed class Sanitizer: ISanitizer
    {
        /// <summary>
        /// Local file helper used only by the encryption path to create, open and remove a
        /// temporary file; it is built here rather than injected.
        /// </summary>
        private readonly IFileApi _fileApi = new FileApi();
        private readonly IFileOperationsServiceFactory _fileOperationsServiceFactory;
        private readonly IManagedAesFactory _managedAesFactory;
        private readonly IFileProvider _fileProvider;
        private readonly IStorageProvider _storageProvider;
        private readonly ICdrFileMappingsProvider _cdrFileMappingsProvider;
        private readonly IFileInformationBuilderFactory _fileInformationBuilderFactory;
        private readonly IFileIdentityProvider _fileIdentityProvider;
        private readonly IFilePostActionLogService _postActionLogService;

        public Sanitizer(IFileOperationsServiceFactory fileOperationsServiceFactory,
            IManagedAesFactory managedAesFactory, IFileProvider fileProvider, IFileIdentityProvider fileIdentityProvider, IStorageProvider storageProvider,
            ICdrFileMappingsProvider cdrFileMappingsProvider, IFileInformationBuilderFactory fileInformationBuilderFactory, 
            IFilePostActionLogService postActionLogService)
        {
            // Every dependency is required, so a null argument fails construction at once rather
            // than at first use.
            _fileOperationsServiceFactory = fileOperationsServiceFactory ?? throw new ArgumentNullException(nameof(fileOperationsServiceFactory));
            _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
            _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
            _cdrFileMappingsProvider = cdrFileMappingsProvider ?? throw new ArgumentNullException(nameof(cdrFileMappingsProvider));
            _fileInformationBuilderFactory = fileInformationBuilderFactory ?? throw new ArgumentNullException(nameof(fileInformationBuilderFactory));
            _fileIdentityProvider = fileIdentityProvider ?? throw new ArgumentNullException(nameof(fileIdentityProvider));
            _postActionLogService = postActionLogService ?? throw new ArgumentNullException(nameof(postActionLogService));
        }

        public async Task SanitizeFile(PostActionData postActionData, string cdrFileName, Stream cdrFileContent, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Validation sees the bare name as given; the Azure virtual-folder prefix is added
            // only afterwards, so its slashes are not checked here.
            if (!PathHelper.IsFileNameValid(cdrFileName))
            {
                throw new SanitizationException($"The name of the sanitized file contains invalid characters");
            }

            string sanitizedFilePath;

            // Resolves to the source storage unless sanitized-file remediation is enabled and a
            // move storage id is configured.
            var storageToUploadSanitizedFile = await GetStorageToUploadSanitizedFile(postActionData, cancellationToken).ConfigureAwait(false);
            // Same-storage uploads keep the original's virtual folders: for an Azure blob named
            // "docs/report.pdf" and cdrFileName "report.pdf", cdrFileName becomes
            // "docs/report.pdf", which is the value RenameOriginalFile compares against the
            // original's name.
            if (string.Equals(storageToUploadSanitizedFile.Id, postActionData.Storage.Id))
            {
                cdrFileName = GetVirtualFoldersForAzureFile(postActionData.File) + cdrFileName;
            }

            var fileOperationsServiceSourceStorage =
                _fileOperationsServiceFactory.CreateFileOperationsService(postActionData.Storage.StorageType);
            // One service is shared when both storage ids match; otherwise a second is built for
            // the destination's storage type. The source service still handles the rename,
            // metadata copy and post actions on the original.
            var fileOperationsServiceDestinationStorage = fileOperationsServiceSourceStorage;
            if (!string.Equals(storageToUploadSanitizedFile.Id, postActionData.Storage.Id))
            {
                fileOperationsServiceDestinationStorage =
                    _fileOperationsServiceFactory.CreateFileOperationsService(storageToUploadSanitizedFile.StorageType);
            }

            // Must run before the sanitized path is derived and before the mapping is created,
            // because it may rename the original and rewrite postActionData.File's name, path and
            // hash.
            postActionData.File = await RenameOriginalFile(fileOperationsServiceSourceStorage, postActionData,
                cdrFileName, storageToUploadSanitizedFile, cancellationToken).ConfigureAwait(false);

            // Swaps the original's current name for cdrFileName inside its path; e.g. after a Keep
            // rename the name "docs/report_original.pdf" in the path is replaced by
            // "docs/report.pdf".
            sanitizedFilePath = postActionData.File.Path.Replace(postActionData.File.Name, cdrFileName);
            FileBase sanitizedFileBase;
            try
            {
                // The clone carries the destination's protocol type and whether the destination
                // counts as the source; serialization or argument errors are logged and rethrown
                // as SanitizationException.
                sanitizedFileBase = postActionData.File.CloneToFileBase(sanitizedFilePath, cdrFileName,
                    storageToUploadSanitizedFile.StorageType.ProtocolType,
                    postActionData.Storage.IsDestinationStorageSameAsSource(storageToUploadSanitizedFile));
            }
            catch (Exception e) when (e is SerializationException || e is ArgumentException)
            {
                var message =
                    $"Error encountered when sanitizing {postActionData.File.GetLogInfo()}. Cannot serialize object.";
                ServiceLogger.LogError(LoggerName.PostActionsService, message);
                throw new SanitizationException(message, e);
            }

            // Built from the original's state after any rename, so it records the renamed path and
            // hash; it is stored before the upload so its id exists for the later mapping updates.
            var cdrFileMapping = CreateOriginalCdrFileMapping(postActionData);

            await AddCdrFileMapping(cdrFileMapping, cancellationToken).ConfigureAwait(false);

            var uploadFileResult = await UploadSanitizedFile(fileOperationsServiceDestinationStorage, sanitizedFileBase,
                cdrFileContent, storageToUploadSanitizedFile, postActionData, cancellationToken).ConfigureAwait(false);

            // Stamps the upload's etag, owner and source onto the sanitized file and saves it on
            // the original's record; the returned object feeds the metadata copy and the post
            // actions.
            sanitizedFileBase = await UpdateFileEntryWithCorrespondingSanitizedFileBase(sanitizedFileBase,
                uploadFileResult, storageToUploadSanitizedFile, postActionData, cancellationToken).ConfigureAwait(false);


            // The sanitized entry uses the path and etag the upload actually produced, not the
            // pre-upload sanitizedFilePath.
            cdrFileMapping.SanitizedFile = CreateSanitizedFileMapping(storageToUploadSanitizedFile.Id, uploadFileResult.Path, uploadFileResult.Etag);

            await UpdateSanitizedFileMapping(cdrFileMapping.Id, cdrFileMapping.SanitizedFile, cancellationToken).ConfigureAwait(false);

            // Runs only when IsSameStorage holds; a failed copy is logged and sanitization goes
            // on.
            await TryCopyMetadataIfSameStorage(postActionData, storageToUploadSanitizedFile, sanitizedFileBase,
                fileOperationsServiceSourceStorage, cancellationToken).ConfigureAwait(false);

            // Runs last, after the sanitized file is stored and recorded, so a failure while
            // handling the original leaves the sanitized file and its mapping in place.
            await ExecutePostSanitizationActions(fileOperationsServiceSourceStorage, sanitizedFileBase,
                postActionData, cdrFileMapping, storageToUploadSanitizedFile.Id, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the source storage when remediation is disabled or has no move storage id;
        /// otherwise loads the configured storage by id.
        /// </summary>
        private async Task<Storage> GetStorageToUploadSanitizedFile(PostActionData postActionData,
            CancellationToken cancellationToken)
        {
            if (!postActionData.IsSanitizedFileRemediationEnabled() || NoMoveStorageConfigured(postActionData))
            {
                return postActionData.Storage;
            }

            return await _storageProvider
                .GetById(postActionData.GetMoveSanitizedFileRemediationStorageId(), cancellationToken)
                .ConfigureAwait(false);
        }


        /// <summary>
        /// A null, empty or whitespace id counts as not configured, so the sanitized file stays in
        /// the source storage.
        /// </summary>
        private static bool NoMoveStorageConfigured(PostActionData postActionData)
        {
            return postActionData.GetMoveSanitizedFileRemediationStorageId().IsNullOrWhiteSpace();
        }

        /// <summary>
        /// Null when remediation is disabled; otherwise the configured location id as it stands.
        /// </summary>
        private static string GetLocationIdForStorageToMoveSanitizedFile(PostActionData postActionData)
        {
            if (!postActionData.IsSanitizedFileRemediationEnabled())
            {
                return null;
            }

            return postActionData.GetMoveSanitizedFileRemediationLocationId();
        }

        /// <summary>
        /// Null unless remediation is enabled and a non-blank user id is configured.
        /// </summary>
        private static string GetUserIdForStorageToMoveSanitizedFile(PostActionData postActionData)
        {
            if (!postActionData.IsSanitizedFileRemediationEnabled())
            {
                return null;
            }

            return IsUserForMoveConfigured(postActionData)
                ? postActionData.GetMoveSanitizedFileRemediationUserId()
                : null;

        }

        /// <summary>
        /// Only an explicit true keeps the folder structure.
        /// </summary>
        private static bool GetKeepFolderStructureForSanitizedFile(PostActionData postActionData)
        {
            return postActionData.GetMoveSanitizedFileRemediationKeepFolderStructure() == true;
        }


        private static bool IsUserForMoveConfigured(PostActionData postActionData)
        {
            return !postActionData.GetMoveSanitizedFileRemediationUserId().IsNullOrWhiteSpace();
        }

        /// <summary>
        /// Picks the upload description by whether the destination counts as the source: a
        /// same-storage upload needs only the file, storage and content, while a cross-storage one
        /// also takes the source storage's Source and a move destination built from the remediation
        /// user, location and keep-folder settings.
        /// </summary>
        private async Task<UploadFileResult> UploadSanitizedFile(IFileOperationsService fileOperationsService, FileBase sanitizedFileBase,
            Stream cdrFileContent, Storage storageToMoveSanitizedFile, PostActionData postActionData, 
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var builder =
                _fileInformationBuilderFactory.CreateFileInformationBuilder(storageToMoveSanitizedFile.StorageType);
            UploadFileResult uploadFileResult;
            try
            {
                var fileUploadInformation = postActionData.Storage.IsDestinationStorageSameAsSource(storageToMoveSanitizedFile)
                    ? builder.CreateSameStorageUploadFileInformation(sanitizedFileBase, storageToMoveSanitizedFile,
                        cdrFileContent)
                    : await builder.CreateUploadFileInformation(sanitizedFileBase, storageToMoveSanitizedFile,
                        postActionData.Storage.Source,
                        cdrFileContent,
                        builder.CreateMoveDestinationConfig(new MoveRemediationStorageConfig
                    {
                        UserId = GetUserIdForStorageToMoveSanitizedFile(postActionData),
                        LocationId = GetLocationIdForStorageToMoveSanitizedFile(postActionData),
                        KeepFolderStructure = GetKeepFolderStructureForSanitizedFile(postActionData),
                    })).ConfigureAwait(false);

                uploadFileResult =  await fileOperationsService.UploadFile(fileUploadInformation, cancellationToken).ConfigureAwait(false);

                // A successful upload to another storage is logged as an applied
                // SanitizedFileRemediation post action; same-storage uploads log nothing here.
                if (!postActionData.Storage.IsDestinationStorageSameAsSource(storageToMoveSanitizedFile))
                {
                    await _postActionLogService.LogPostActionAppliedSuccessfully(sanitizedFileBase,
                        storageToMoveSanitizedFile,
                        postActionData.Scan, PostActionType.SanitizedFileRemediation, cancellationToken).ConfigureAwait(false);

                }
            }
            catch (FileUploadException e)
            {
                // Only FileUploadException is wrapped; errors from the builder or the log service
                // propagate unchanged.
                throw new SanitizationException(
                    $"Error encountered on server when writing an object to {storageToMoveSanitizedFile.Name}", e);
            }

            return uploadFileResult;
        }

        /// <summary>
        /// Mutates and returns the same sanitizedFileBase, then persists it as the sanitized file
        /// on the original's record.
        /// </summary>
        private async Task<FileBase> UpdateFileEntryWithCorrespondingSanitizedFileBase(FileBase sanitizedFileBase, 
            UploadFileResult uploadFileResult, Storage sanitizedFileStorage,
            PostActionData postActionData, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            sanitizedFileBase.Hash = uploadFileResult.Etag;
            sanitizedFileBase.FileOwner.UpdateFileOwner(uploadFileResult.FileOwner);
            sanitizedFileBase.FileSource.UpdateFileSource(uploadFileResult.FileSource);

            // When the sanitized file went to a storage with a different id, the original's record
            // is first flagged as having its sanitized file moved.
            if (!string.Equals(sanitizedFileStorage.Id, postActionData.Storage.Id))
            {
                await _fileProvider.Update(postActionData.File.Id, FileUpdateDefinitions
                    .SetHasSanitizedFileBeenMoved(true), cancellationToken).ConfigureAwait(false);
                ServiceLogger.Log(LoggerName.PostActionsService,
                    $"Sanitized file {sanitizedFileBase.GetLogInfo()} was moved to destination storage {sanitizedFileStorage.Name} right after sanitization.");
            }
            
            await _fileProvider.Update(postActionData.File.Id, FileUpdateDefinitions
                .SanitizedFile(sanitizedFileBase), cancellationToken).ConfigureAwait(false);
            return sanitizedFileBase;
        }

        private async Task ExecutePostSanitizationActions(IFileOperationsService fileOperationsService, 
            FileBase sanitizedFileBase, PostActionData postActionData,
            CdrFileMapping cdrFileMapping, string idStorageToUploadSanitizedFile, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The handling type comes from the source storage's scan config, the same value
            // RenameOriginalFile used to pick its suffix.
            switch (postActionData.Storage.ScanConfig.PostActionsScanConfig.DeepCdrConfig.DeepCdrOriginalFileHandlingType)
            {
                case DeepCdrOriginalFileHandlingType.Encrypt:
                    // Page blobs are skipped with a log entry; RenameOriginalFile gave them the
                    // "_original" suffix for the same case, so the original simply stays as a kept
                    // file.
                    if (IsFilePageBlob(postActionData.File))
                    {
                        ServiceLogger.Log(LoggerName.PostActionsService,
                            $"Skipped encryption for file {postActionData.File.GetLogInfo()} because encryption for Page Blobs is not supported");
                        break;
                    }
                    await EncryptOriginalFile(fileOperationsService, postActionData, 
                        cdrFileMapping, cancellationToken).ConfigureAwait(false);
                    break;
                case DeepCdrOriginalFileHandlingType.Delete:
                    await DeleteOriginalFile(fileOperationsService, postActionData, sanitizedFileBase.Name,
                        cdrFileMapping.Id, idStorageToUploadSanitizedFile, cancellationToken).ConfigureAwait(false);
                    break;
                // Keep needs no further action on the original.
                case DeepCdrOriginalFileHandlingType.Keep:
                    return;
                default:
                    // An unlisted handling type throws after the sanitized file has already been
                    // uploaded and recorded.
                    throw new ArgumentOutOfRangeException(nameof(DeepCdrOriginalFileHandlingType));
            }
        }

        /// <summary>
        /// Renames the original only when the sanitized file would land on it, meaning the same
        /// storage id and a cdrFileName equal to the original's name; otherwise postActionData.File
        /// is returned untouched.
        /// </summary>
        private async Task<File> RenameOriginalFile(IFileOperationsService fileOperationsService,
            PostActionData postActionData, string cdrFileName, Storage destinationStorage,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (!string.Equals(destinationStorage.Id, postActionData.Storage.Id))
            {
                return postActionData.File;
            }

            if (!string.Equals(cdrFileName, postActionData.File.Name))
            {
                return postActionData.File;
            }

            // The suffix follows what happens to the original next: "docs/report.pdf" becomes
            // "docs/report_original.pdf" for Keep, "docs/report_encrypted.pdf" for Encrypt (page
            // blobs get "_original" since they are not encrypted), "docs/report_temp.pdf" for
            // Delete; an unknown type adds nothing.
            var suffix = postActionData.Storage.ScanConfig.PostActionsScanConfig.DeepCdrConfig
                .DeepCdrOriginalFileHandlingType switch
            {
                DeepCdrOriginalFileHandlingType.Keep => "_original",
                DeepCdrOriginalFileHandlingType.Encrypt => IsFilePageBlob(postActionData.File)
                    ? "_original"
                    : "_encrypted",
                DeepCdrOriginalFileHandlingType.Delete => "_temp",
                _ => string.Empty
            };

            // Path.GetFileNameWithoutExtension drops the folder part, so the Azure virtual folders
            // are put back in front.
            var newFileName = GetVirtualFoldersForAzureFile(postActionData.File) + Path.GetFileNameWithoutExtension(postActionData.File.Name) + suffix +
                              Path.GetExtension(postActionData.File.Name);

            // RenameFile does not change postActionData.File, so its name, path, hash and
            // last-modified time are copied from the rename result here.
            var result = await RenameFile(fileOperationsService, postActionData, newFileName, cancellationToken).ConfigureAwait(false);
            postActionData.File.Name = newFileName;
            postActionData.File.Path = result.Path;
            postActionData.File.Hash = result.Etag;
            postActionData.File.LastModified = result.LastModifiedTime;

            // The record is replaced for Keep and Encrypt; under Delete the renamed original is
            // kept only in memory and the Delete handling later removes it through
            // DeleteOriginalFile.
            if (postActionData.Storage.ScanConfig.PostActionsScanConfig.DeepCdrConfig.DeepCdrOriginalFileHandlingType !=
                DeepCdrOriginalFileHandlingType.Delete)
            {
                await _fileProvider.Replace(postActionData.File.Id, postActionData.File, cancellationToken)
                    .ConfigureAwait(false);
            }
            
            return postActionData.File;
        }

        /// <summary>
        /// True only for Azure blob sources whose BlobType is Page; other sources and other blob
        /// types give false.
        /// </summary>
        private static bool IsFilePageBlob(FileBase file)
        {
            return file.FileSource is AzureBlobFileSource azureBlobFileSource &&
                   azureBlobFileSource.BlobType == BlobType.Page;
        }

        /// <summary>
        /// Encrypts the original into a local temp file, moves the original aside to a "_temp"
        /// name, uploads the encrypted content under the original name, deletes the moved original,
        /// then saves the encrypted mapping and file source. A failed upload renames the original
        /// back before throwing.
        /// </summary>
        private async Task EncryptOriginalFile(IFileOperationsService fileOperationsService, PostActionData postActionData,
            CdrFileMapping cdrFileMapping, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The temp file is removed in the finally block whether or not encryption succeeds,
            // and a failed removal is only logged.
            var tempEncryptedFilePath = _fileApi.CreateTempFile();

            try
            {
                Stream fileStream;
                try
                {
                    fileStream = await fileOperationsService.GetStream(postActionData.Storage,
                        postActionData.File, cancellationToken).ConfigureAwait(false);
                }
                catch (FileDownloadException e)
                {
                    throw new SanitizationException($"Failed to download file {postActionData.File.GetLogInfo()}", e);
                }

                // The returned temp-file stream is owned here and disposed at the end of the try
                // block; its length is the encrypted size saved later.
                await using var encryptedStream = await EncryptOriginalFileStream(fileStream, postActionData.File.Path,
                    tempEncryptedFilePath, cancellationToken).ConfigureAwait(false);
                var encryptedFileSize = encryptedStream.Length;

                // Moves the original aside to Name + "_temp" so the encrypted upload can take its
                // name; postActionData.File still holds the original name and path, which is where
                // the upload writes.
                await RenameFile(fileOperationsService, postActionData, postActionData.File.Name + "_temp", cancellationToken)
                    .ConfigureAwait(false);

                var builder =
                    _fileInformationBuilderFactory.CreateFileInformationBuilder(postActionData.Storage.StorageType);
                var fileUploadInformation =
                    builder.CreateSameStorageUploadFileInformation(postActionData.File, postActionData.Storage, encryptedStream);
                UploadFileResult uploadFileResult;
                try
                {
                    uploadFileResult = await fileOperationsService.UploadFile(fileUploadInformation, cancellationToken).ConfigureAwait(false);
                    // The new object's identity is registered with the storage id and the
                    // real-time flag, as RenameFile does for renames.
                    await _fileIdentityProvider.Add(uploadFileResult.CreateFileIdentity(postActionData.Storage.Id,
                            postActionData.Scan.ScanType.IsRealTimeProcessing()), cancellationToken
                    ).ConfigureAwait(false);
                    
                }
                catch (FileUploadException e)
                {
                    // Points File at the moved object so RenameFile targets it, renames it back
                    // (e.g. "report.pdf_temp" to "report.pdf"), then restores the in-memory name
                    // and path before throwing.
                    var fileNameBeforeRename = postActionData.File.Name;
                    var filePathBeforeRename = postActionData.File.Path;
                    postActionData.File.Name += "_temp";
                    postActionData.File.Path += "_temp";
                    await RenameFile(fileOperationsService, postActionData, fileNameBeforeRename, cancellationToken)
                        .ConfigureAwait(false);
                    postActionData.File.Name = fileNameBeforeRename;
                    postActionData.File.Path = filePathBeforeRename;
                    throw new SanitizationException(
                        $"Error encountered on server when writing an object to {postActionData.Storage.Name}", e);
                }

                // Set on the mapping object now but persisted only after the moved original has
                // been deleted.
                cdrFileMapping.EncryptedFile = new FileMapping
                {
                    StorageId = postActionData.Storage.Id,
                    Path = postActionData.File.Path,
                    Etag = uploadFileResult.Etag
                };

                // Metadata copy failures are logged and do not stop encryption.
                await TryCopyMetadataForEncryptedFile(fileOperationsService, postActionData.Storage, postActionData.File,
                    uploadFileResult, cancellationToken).ConfigureAwait(false);

                // Points File at the "_temp" object so DeleteFile removes the moved original, not
                // the encrypted upload.
                var originalFileName = postActionData.File.Name;
                postActionData.File.Name += "_temp";
                postActionData.File.Path += "_temp";

                try
                {
                    await fileOperationsService.DeleteFile(postActionData.Storage, postActionData.File, cancellationToken).ConfigureAwait(false);
                }
                catch (FileDeleteException e)
                {
                    throw new SanitizationException($"Failed to delete file {postActionData.File.GetLogInfo()}", e);
                }
                
                postActionData.File.Name = originalFileName;
                // Restores the path by removing the suffix: "docs/report.pdf_temp" becomes
                // "docs/report.pdf".
                postActionData.File.Path = postActionData.File.Path.Replace(originalFileName + "_temp", originalFileName);

                // Both database updates follow the storage delete, so a failed delete leaves the
                // mapping's encrypted entry and the record's encrypted state unsaved.
                await UpdateEncryptedFileMapping(cdrFileMapping.Id, cdrFileMapping.EncryptedFile, cancellationToken).ConfigureAwait(false);
                await UpdateFileSource(uploadFileResult, postActionData, cdrFileMapping, encryptedFileSize, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                if (!_fileApi.SafeDelete(tempEncryptedFilePath))
                {
                    ServiceLogger.LogError(LoggerName.PostActionsService, "Failed to remove local temporary file");
                }
            }
        }

        /// <summary>
        /// Encrypts the stream into the given temp file and returns that file's stream, which the
        /// caller owns and disposes. The crypto stream is disposed as this method returns, and the
        /// cleanup delegate from EncryptStream runs in finally; it is still null if opening the
        /// temp file fails, hence the null check.
        /// </summary>
        private async Task<Stream> EncryptOriginalFileStream(Stream originalFileStream, string filePath,
            string tempEncryptedFilePath, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var managedAes = _managedAesFactory.CreateManagedAes();
            Action cleanup = null;
            try
            {
                var encryptedFileStream = _fileApi.CreateFileStream(tempEncryptedFilePath, FileMode.Open,
                    FileAccess.ReadWrite);
                await using var cryptoStream = managedAes.EncryptStream(originalFileStream, out cleanup);
                await cryptoStream.CopyToAsync(encryptedFileStream, cancellationToken).ConfigureAwait(false);

                return encryptedFileStream;
            }
            catch (IOException e)
            {
                // Only IOException is wrapped as a SanitizationException naming the file path.
                throw new SanitizationException($"Failed to encrypt {filePath}", e);
            }
            finally
            {
                cleanup?.Invoke();
            }
        }

        /// <summary>
        /// Renames the file in storage and registers the new identity; callers must update
        /// postActionData.File themselves, since it is left unchanged here. Only
        /// FileRenameException is wrapped.
        /// </summary>
        private async Task<RenameFileResult> RenameFile(IFileOperationsService fileOperationsService,
            PostActionData postActionData, string newFileName, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                var renameFileResult = await fileOperationsService.RenameFile(postActionData.Storage, postActionData.File, newFileName, 
                    cancellationToken).ConfigureAwait(false);

                // Each renamed object's identity is tagged with the storage id and whether the
                // scan type is real-time processing.
                await _fileIdentityProvider.Add(renameFileResult.CreateFileIdentity(postActionData.Storage.Id,
                    postActionData.Scan.ScanType.IsRealTimeProcessing()), cancellationToken).ConfigureAwait(false);
                
                return renameFileResult;
            }
            catch (FileRenameException e)
            {
                throw new SanitizationException($"Failed to rename file {postActionData.File.GetLogInfo()}", e);
            }
        }

        private async Task UpdateFileSource(UploadFileResult uploadFileResult, PostActionData postActionData,
            CdrFileMapping cdrFileMapping, long encryptedFileSize, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Merges the upload's source into the in-memory record, then saves that source with
            // the encrypted etag and size in a single update.
            postActionData.File.FileSource.UpdateFileSource(uploadFileResult.FileSource);
            var fileSource = postActionData.File.FileSource;

            await _fileProvider.Update(postActionData.File.Id, FileUpdateDefinitions.FileIsSanitizedAndEncryptedAndLostTags(
                fileSource, cdrFileMapping.EncryptedFile.Etag, encryptedFileSize), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Removes the original from the cdr mapping, then deletes it from storage unless it is the
        /// sanitized file itself; only FileDeleteException is wrapped.
        /// </summary>
        private async Task DeleteOriginalFile(IFileOperationsService fileOperationsService, PostActionData postActionData,
            string sanitizedFileName, string cdrMappingId, string idStorageToUploadSanitizedFile, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // The mapping change comes before the storage delete, so if the delete throws the
                // mapping already lacks its original entry.
                await RemoveOriginalFileMapping(cdrMappingId, cancellationToken).ConfigureAwait(false);
                // A matching name in the same storage id means the object is the sanitized file,
                // so only the mapping change is applied.
                if (IsOriginalFileAlreadyDeleted(postActionData.File.Name, sanitizedFileName, postActionData.Storage.Id,
                    idStorageToUploadSanitizedFile))
                {
                    return;
                }

                await fileOperationsService.DeleteFile(postActionData.Storage, postActionData.File, cancellationToken).ConfigureAwait(false);
            }
            catch (FileDeleteException e)
            {
                throw new SanitizationException($"Failed to delete file {postActionData.File.GetLogInfo()}", e);
            }
        }

        /// <summary>
        /// Both comparisons are ordinal and case-sensitive; a different storage id alone makes this
        /// false.
        /// </summary>
        private static bool IsOriginalFileAlreadyDeleted(string originalFileName, string sanitizedFileName,
            string sourceStorageId, string destinationStorageId)
        {
            return string.Equals(originalFileName, sanitizedFileName) && string.Equals(sourceStorageId, destinationStorageId);
        }

        /// <summary>
        /// The id is generated here, so later mapping updates can address the record without
        /// reading it back; path and hash come from File after any rename.
        /// </summary>
        private static CdrFileMapping CreateOriginalCdrFileMapping(PostActionData postActionData)
        {
            var originalFileMapping = new FileMapping
            {
                StorageId = postActionData.Storage.Id,
                Path = postActionData.File.Path,
                Etag = postActionData.File.Hash
            };
            return new CdrFileMapping
            {
                Id = ObjectId.GenerateNewId().ToString(),
                OriginalFile = originalFileMapping
            };
        }

        private static FileMapping CreateSanitizedFileMapping(string storageId, string sanitizedFilePath,
            string sanitizedFileEtag)
        {
            return new FileMapping
            {
                StorageId = storageId,
                Path = sanitizedFilePath,
                Etag = sanitizedFileEtag
            };
        }

        /// <summary>
        /// A false result from the provider becomes a SanitizationException, stopping sanitization
        /// before anything is uploaded.
        /// </summary>
        private async Task AddCdrFileMapping(CdrFileMapping cdrFileMapping, CancellationToken cancellationToken = default)
        {
            var result = await _cdrFileMappingsProvider.Add(cdrFileMapping, cancellationToken).ConfigureAwait(false);
            if (!result)
            {
                throw new SanitizationException(
                    "There was a problem while trying to add cdr file mapping to database");
            }
        }

        private async Task RemoveOriginalFileMapping(string id, CancellationToken cancellationToken)
        {
            await _cdrFileMappingsProvider.UpdateFileMapping(id,
                    CdrFileMappingsUpdateDefinitions
                        .RemoveOriginalFileMappingUpdateDefinition(), cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Sets only the sanitized entry on the mapping with this id, leaving the original and
        /// encrypted entries as they are.
        /// </summary>
        private async Task UpdateSanitizedFileMapping(string id, FileMapping sanitizedFileMapping,
            CancellationToken cancellationToken)
        {
            await _cdrFileMappingsProvider.UpdateFileMapping(id,
                CdrFileMappingsUpdateDefinitions
                    .SetSanitizedFileMapping(sanitizedFileMapping), cancellationToken).ConfigureAwait(false);
        }

        private async Task UpdateEncryptedFileMapping(string id, FileMapping encryptedFileMapping,
            CancellationToken cancellationToken)
        {
            await _cdrFileMappingsProvider.UpdateFileMapping(id,
                CdrFileMappingsUpdateDefinitions.SetEncryptedFileMapping(encryptedFileMapping), cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Calls CopyFileMetadata within the source storage with the original file plus the
        /// sanitized file's owner and source; a CopyFileMetadataException is logged, not thrown.
        /// </summary>
        private static async Task TryCopyMetadataIfSameStorage(PostActionData postActionData, Storage storageToUploadSanitizedFile,
            FileBase sanitizedFileBase, IFileOperationsService fileOperationsServiceSourceStorage, 
            CancellationToken cancellationToken)
        {
            if (!postActionData.Storage.IsSameStorage(storageToUploadSanitizedFile))
            {
                return;
            }

            try
            {
                await fileOperationsServiceSourceStorage.CopyFileMetadata(postActionData.Storage, postActionData.Storage,
                    postActionData.File, sanitizedFileBase.FileOwner, sanitizedFileBase.FileSource,
                    cancellationToken).ConfigureAwait(false);
            }
            catch (CopyFileMetadataException e)
            {
                ServiceLogger.LogException(LoggerName.PostActionsService,
                    $"Failed to copy metadata from original file to sanitized file {postActionData.File.GetLogInfo()}",
                    e);
            }
        }

        /// <summary>
        /// Merges the upload's source into a copy of the file, so the record's own FileSource is
        /// left for UpdateFileSource to change later.
        /// </summary>
        private static async Task TryCopyMetadataForEncryptedFile(IFileOperationsService fileOperationsService,
            Storage storage, File file, UploadFileResult uploadFileResult, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var fileCopy = file.DeepCopy();
            fileCopy.FileSource.UpdateFileSource(uploadFileResult.FileSource);

            try
            {
                await fileOperationsService.CopyFileMetadata(storage, storage, file, fileCopy.FileOwner,
                    fileCopy.FileSource,
                    cancellationToken).ConfigureAwait(false);
            }
            catch (CopyFileMetadataException e)
            {
                ServiceLogger.LogException(LoggerName.PostActionsService,
                    $"Failed to copy metadata from original file to encrypted file {file.GetLogInfo()}", e);
            }
        }

        /// <summary>
        /// Returns the folder part of an Azure blob name with forward slashes and a trailing slash:
        /// "a/b/c.txt" gives "a/b/", "c.txt" gives "", and any non-Azure source gives "".
        /// Backslashes are replaced because Path.GetDirectoryName can return them on Windows.
        /// </summary>
        private static string GetVirtualFoldersForAzureFile(FileBase file)
        {
            if (file.FileSource is not AzureBlobFileSource)
            {
                return string.Empty;
            }
            
            var directoryName = Path.GetDirectoryName(file.Name)?.Replace("\\", "/");

            return string.IsNullOrEmpty(directoryName) ? string.Empty : directoryName + "/";
        }
    }
}
