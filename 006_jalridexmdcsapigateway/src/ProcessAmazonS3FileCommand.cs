/*
 * Validates a batch of Amazon S3 object paths and supplies the shared file-processing base with
 * per-object data. GetValidationResults walks the requested items one at a time. For each item it
 * checks the path, builds a fresh SDK validator and confirms the object exists. Any empty path or
 * missing object aborts the whole batch with a ProcessFilePathException. Each successful
 * AmazonS3FileValidationResult later feeds CreateFileEntry, which builds the database record, and
 * CreateFileDiscoveryDetails, which pairs that record's id with the S3 object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.amazon;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.api.gateway;

internal sealed class ProcessAmazonS3FileCommand : ProcessFileCommand
{
    private readonly ProcessAmazonS3FileParameters _processFileAmazonS3Parameters;

    public ProcessAmazonS3FileCommand(IGetLicenseValidationQuery getLicenseValidationQuery, IStorageProvider storageProvider, IScanProvider scanProvider,
        IFileProvider fileProvider, IEventBusService eventBus, IStorageValidatorFactory storageValidatorFactory, ProcessFileParametersBase processFileParameters,
        ILicenseStorageTypeValidationFactory licenseStorageTypeValidationFactory) 
        : base(getLicenseValidationQuery, storageProvider, fileProvider, scanProvider, eventBus, storageValidatorFactory, processFileParameters,
            licenseStorageTypeValidationFactory)
    {
        // A null argument passes the cast and is rejected by the ?? check. A non-null parameters
        // object of another type throws InvalidCastException instead.
        _processFileAmazonS3Parameters = (ProcessAmazonS3FileParameters)processFileParameters
            ?? throw new ArgumentNullException(nameof(processFileParameters));
    }

    private async Task<List<AmazonS3FileValidationResult>> GetAmazonS3FileValidationResults(Storage storage, CancellationToken cancellationToken)
    {
        var validationResults = new List<AmazonS3FileValidationResult>();
        
        // Items are validated sequentially and in order. The first failure throws, and results
        // already gathered for earlier items are discarded.
        foreach (AmazonS3FileParameters file in _processFileAmazonS3Parameters.Items)
        {
            // Only null or empty paths are rejected here; a whitespace-only path still goes to the
            // validator.
            if (string.IsNullOrEmpty(file.FilePath))
            {
                throw new ProcessFilePathException(ProcessFileDto.GetProcessFileDtoFailedFilePathIsEmpty());
            }

            validationResults.Add(await ValidateAmazonS3FilePath(storage, file.FilePath, cancellationToken)
                .ConfigureAwait(false));
        }
        
        return validationResults;
    }
    
     private async Task<AmazonS3FileValidationResult> ValidateAmazonS3FilePath(Storage amazonS3SdkStorage, string filePath, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The storage must really be an AwsSdkStorage and the factory's result must implement
        // IAwsSdkValidator. Otherwise these casts throw InvalidCastException.
        var amazonS3SdkValidator = StorageValidatorFactory.CreateAwsSdkValidator((AwsSdkStorage)amazonS3SdkStorage, cancellationToken);
        var validationResult =
            await ((IAwsSdkValidator)amazonS3SdkValidator).TestIfFileExists(filePath, cancellationToken).ConfigureAwait(false);
        // Any non-success result becomes an exception carrying the requested path plus the
        // validator's own key and message.
        if (validationResult.Result != StorageValidationResult.ResultType.Success)
        {
            throw new ProcessFilePathException(ProcessFileDto.GetProcessFileDtoFailedFileNotFound(filePath,
                validationResult.ResponseKey,
                validationResult.ResponseMessage));
        }

        return validationResult;
    }

     protected override async Task<File> CreateFileEntry(string scanId, StorageValidationResult validationResult, CancellationToken cancellationToken)
     {
         cancellationToken.ThrowIfCancellationRequested();
         // The cast assumes the result came from this class's GetValidationResults.
         var amazonS3FileValidationResult = (AmazonS3FileValidationResult)validationResult;
         // The display name is the last segment of the object key; for example, key
         // "reports/q1.pdf" gives "q1.pdf". LastModified, converted to UTC, fills both the created
         // and the modified date.
         return await CreateFile(scanId, Path.GetFileName(amazonS3FileValidationResult.File.Key), 
                amazonS3FileValidationResult.File.Key, amazonS3FileValidationResult.File.Size, amazonS3FileValidationResult.File.TrimmedETag(),
                FileOwner.AmazonFileOwner(), amazonS3FileValidationResult.File.LastModified.ToUniversalTime(),
                amazonS3FileValidationResult.File.LastModified.ToUniversalTime(), new AmazonS3FileSource(), cancellationToken)
            .ConfigureAwait(false);
     }

     protected override async Task<List<StorageValidationResult>> GetValidationResults(ProcessFilePrerequisitesData processFilePrerequisitesData,
         CancellationToken cancellationToken)
     {
            var validationResults = await GetAmazonS3FileValidationResults(processFilePrerequisitesData.Storage, cancellationToken)
                .ConfigureAwait(false);
            // The results are copied into a new list because List<AmazonS3FileValidationResult>
            // cannot be used directly as List<StorageValidationResult>.
            return new List<StorageValidationResult>(validationResults);
     }

     protected override FileDiscoveryDetails CreateFileDiscoveryDetails(File file, StorageValidationResult validationResult)
     {
         var amazonS3FileValidationResult = (AmazonS3FileValidationResult)validationResult;
            
         return new AmazonS3FileDiscoveryDetails()
         {
             DbFileId = file.Id,
             AmazonFile = amazonS3FileValidationResult.File
         };
     }
}
