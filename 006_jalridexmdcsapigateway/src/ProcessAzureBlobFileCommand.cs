/*
 * Confirms that each requested Azure blob exists and maps the confirmed blobs onto the shared
 * file-processing base. GetValidationResults walks the requested items in order. Each item needs a
 * non-blank blob name, and ValidateAzureBlobFilePath checks it against its container through a
 * newly created blob validator. The first blank name or missing blob throws a
 * ProcessFilePathException, which stops the batch. CreateFileEntry turns each confirmed blob into
 * a file record whose source notes the blob type and container. CreateFileDiscoveryDetails links
 * that record's id back to the blob.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.api.gateway;

internal sealed class ProcessAzureBlobFileCommand : ProcessFileCommand
{
    private readonly ProcessAzureBlobFileParameters _processAzureBlobFileParameters;

    public ProcessAzureBlobFileCommand(IGetLicenseValidationQuery getLicenseValidationQuery, IStorageProvider storageProvider, IScanProvider scanProvider,
        IFileProvider fileProvider, IEventBusService eventBus, IStorageValidatorFactory storageValidatorFactory, ProcessFileParametersBase processFileParameters,
        ILicenseStorageTypeValidationFactory licenseStorageTypeValidationFactory)
        : base(getLicenseValidationQuery, storageProvider, fileProvider, scanProvider, eventBus, storageValidatorFactory, processFileParameters,
            licenseStorageTypeValidationFactory) 
    {
        // A null argument reaches the ?? check and throws ArgumentNullException. A parameters
        // object of another derived type fails the cast with InvalidCastException.
        _processAzureBlobFileParameters = (ProcessAzureBlobFileParameters) processFileParameters ?? throw new ArgumentNullException(nameof(processFileParameters));
    }

     protected override FileDiscoveryDetails CreateFileDiscoveryDetails(File file, StorageValidationResult validationResult)
     {
         // The cast relies on the result having been produced by ValidateAzureBlobFilePath.
         var azureBlobFileValidationResult = (AzureBlobFileValidationResult)validationResult;

         return new AzureBlobFileDiscoveryDetails()
         {
             DbFileId = file.Id,
             AzureBlobFile = azureBlobFileValidationResult.AzureBlobFile
         };
     }

     protected override async Task<File> CreateFileEntry(string scanId, StorageValidationResult validationResult, CancellationToken cancellationToken)
     {
         // Unlike the other overrides, this method does not check the token itself; it only passes
         // it on to CreateFile.
         var azureBlobFileValidationResult = (AzureBlobFileValidationResult)validationResult;
         // The blob's own Name, Path, Size, Hash, creation date and last-modified date are passed
         // through unchanged, with no UTC conversion here.
         return await CreateFile(scanId, azureBlobFileValidationResult.AzureBlobFile.Name, 
                azureBlobFileValidationResult.AzureBlobFile.Path, azureBlobFileValidationResult.AzureBlobFile.Size,
                azureBlobFileValidationResult.AzureBlobFile.Hash, FileOwner.AzureBlobFileOwner(),
                azureBlobFileValidationResult.AzureBlobFile.CreatedDate, azureBlobFileValidationResult.AzureBlobFile.LastModifiedDate,
                new AzureBlobFileSource()
                {
                    BlobType = azureBlobFileValidationResult.AzureBlobFile.BlobType,
                    Container = azureBlobFileValidationResult.AzureBlobFile.ContainerName
                }, cancellationToken)
             .ConfigureAwait(false);
     }
     
     protected override async Task<List<StorageValidationResult>> GetValidationResults(ProcessFilePrerequisitesData processFilePrerequisitesData,
         CancellationToken cancellationToken)
     {
            var validationResults = await GetAzureBlobFileValidationResults(processFilePrerequisitesData.Storage, cancellationToken)
                .ConfigureAwait(false);
            // The new list widens the element type to StorageValidationResult, which List<T>
            // invariance does not allow on the original list.
            return new List<StorageValidationResult>(validationResults);
     }
    
     private async Task<List<AzureBlobFileValidationResult>> GetAzureBlobFileValidationResults(Storage storage, CancellationToken cancellationToken)
     {
         var validationResults = new List<AzureBlobFileValidationResult>();
            
         foreach (AzureBlobFileParameters file in _processAzureBlobFileParameters.Items)
         {
             // Null, empty and whitespace-only names all count as missing.
             if(string.IsNullOrWhiteSpace(file.FilePath))
             {
                 throw new ProcessFilePathException(ProcessFileDto.GetProcessFileDtoFailedFilePathIsEmpty());
             }
             // Each blob is validated with its own ContainerName, so one batch can span several
             // containers.
             validationResults.Add(await ValidateAzureBlobFilePath(storage, file.FilePath, file.ContainerName, cancellationToken)
                 .ConfigureAwait(false));
         }
            
         return validationResults;
     }
        
     private async Task<AzureBlobFileValidationResult> ValidateAzureBlobFilePath(Storage azureBlobStorage, string blobName, string containerName, CancellationToken cancellationToken)
     {
         cancellationToken.ThrowIfCancellationRequested();
         // The storage argument must be an AzureBlobStorage, or the cast throws
         // InvalidCastException.
         var azureValidator = StorageValidatorFactory.CreateAzureBlobValidator((AzureBlobStorage)azureBlobStorage);
         var validationResult =
             await ((IAzureBlobValidator)azureValidator).TestIfBlobExists(blobName, containerName, cancellationToken).ConfigureAwait(false);
         if (validationResult.Result != StorageValidationResult.ResultType.Success)
         {
             // The blob name is what identifies the failure, and the validator's own key and
             // message are passed along with it.
             throw new ProcessFilePathException(ProcessFileDto.GetProcessFileDtoFailedFileNotFound(blobName, validationResult.ResponseKey, validationResult.ResponseMessage));
         }

         return validationResult;
     }
}
