/*
 * Validates Box files and converts them into file records for the shared file-processing base. The
 * request chooses one mode through FilterType. ByPath reads Items, where each item gives a path,
 * user name and group name. ByIds reads BoxIdsCollection, where each entry is a pair of file id
 * and user id. Both modes build a BoxFileFilter for each entry and send it through
 * ValidateBoxFile. ValidateBoxFile calls the matching existence check and throws on the first
 * failure. A confirmed BoxFileValidationResult carries the Box file and the user it was resolved
 * for. CreateFileEntry turns that into a record with a rebuilt path, an owner and Box ids, and
 * CreateFileDiscoveryDetails keeps the file and user together with the record id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Box.V2.Models;
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.api.gateway;

internal sealed class ProcessBoxFileCommand : ProcessFileCommand
{
    private readonly ProcessBoxFileParameters _processBoxFileParameters;

    public ProcessBoxFileCommand(IGetLicenseValidationQuery getLicenseValidationQuery, IStorageProvider storageProvider, IScanProvider scanProvider,
        IFileProvider fileProvider, IEventBusService eventBus, IStorageValidatorFactory storageValidatorFactory, ProcessFileParametersBase processFileParameters,
        ILicenseStorageTypeValidationFactory licenseStorageTypeValidationFactory) 
        : base(getLicenseValidationQuery, storageProvider, fileProvider, scanProvider, eventBus, storageValidatorFactory, processFileParameters,
            licenseStorageTypeValidationFactory)
    {
        // A null argument is rejected by the ?? check. A non-null object of another parameters
        // type fails the cast with InvalidCastException.
        _processBoxFileParameters = (ProcessBoxFileParameters)processFileParameters
            ?? throw new ArgumentNullException(nameof(processFileParameters));
    }

    private async Task<List<BoxFileValidationResult>> GetBoxFileIdsValidationResults(Storage storage, CancellationToken cancellationToken)
    {
        var validationResults = new List<BoxFileValidationResult>();
            
        // Unlike the path mode, this loop does not check for empty ids; they go straight to the
        // validator.
        foreach ((string FileId, string UserId) tuple in _processBoxFileParameters.BoxIdsCollection)
        {
            string fileId = tuple.FileId;
            string userId = tuple.UserId;
                
            var boxFileFilter = new BoxFileFilter
            {
                Filter = _processBoxFileParameters.FilterType,
                FileId = fileId,
                UserId = userId
            };

            validationResults.Add(await ValidateBoxFile(storage, boxFileFilter, cancellationToken).ConfigureAwait(false));
        }
        
        return validationResults;
    }
    
    private async Task<List<BoxFileValidationResult>> GetBoxFilePathsValidationResults(Storage storage, CancellationToken cancellationToken)
    {
        var validationResults = new List<BoxFileValidationResult>();
        
        foreach (BoxFileParameters file in _processBoxFileParameters.Items)
        {
            // Only null or empty paths are rejected; whitespace-only paths are passed on to the
            // validator.
            if (string.IsNullOrEmpty(file.FilePath))
            {
                throw new ProcessFilePathException(ProcessFileDto.GetProcessFileDtoFailedFilePathIsEmpty());
            }

            var boxFileFilter = new BoxFileFilter
            {
                Filter = _processBoxFileParameters.FilterType,
                FilePath = file.FilePath,
                UserName = file.UserName,
                GroupName = file.GroupName
            };

            validationResults.Add(await ValidateBoxFile(storage, boxFileFilter, cancellationToken).ConfigureAwait(false));
        }
        
        return validationResults;
    }

    /// <summary>
    /// The storage must be a BoxStorage. Only the fields relevant to the filter mode are read from
    /// filterConfig.
    /// </summary>
    private async Task<BoxFileValidationResult> ValidateBoxFile(Storage boxStorage, BoxFileFilter filterConfig, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var boxValidator = StorageValidatorFactory.CreateBoxValidator((BoxStorage)boxStorage);
        BoxFileValidationResult validationResult;

        switch (filterConfig.Filter)
        {
            // ByPath resolves the file from the path within the scope of the given user name and
            // group name.
            case BoxFilterType.ByPath:
                validationResult = await ((IBoxValidator)boxValidator).TestIfFileExistsByPath(filterConfig.FilePath, filterConfig.UserName,
                       filterConfig.GroupName, cancellationToken).ConfigureAwait(false);
                break;
            case BoxFilterType.ByIds:
                validationResult= await ((IBoxValidator)boxValidator).TestIfFileExistsByIds(filterConfig.FileId, filterConfig.UserId,
                        cancellationToken).ConfigureAwait(false);
                break;
            // A filter value other than ByPath or ByIds throws before any Box call is made.
            default:
                throw new ArgumentOutOfRangeException(nameof(filterConfig.Filter));
        }

        if (validationResult.Result != StorageValidationResult.ResultType.Success)
        {
            // The failure names whatever identified the file in the request: the path in ByPath
            // mode, or the file id in ByIds mode.
            string key = filterConfig.Filter switch
            {
                BoxFilterType.ByPath => filterConfig.FilePath,
                BoxFilterType.ByIds => filterConfig.FileId,
                _ => throw new ArgumentOutOfRangeException(nameof(filterConfig.Filter))
            };
            throw new ProcessFilePathException(ProcessFileDto.GetProcessFileDtoFailedFileNotFound(key,
                validationResult.ResponseKey,
                validationResult.ResponseMessage));
        }

        return validationResult;
    }

    /// <summary>
    /// Builds a slash-separated display path. Without PathCollection, owner name "Team" and item
    /// "a.txt" give "Team/a.txt".
    /// </summary>
    private static string BuildPathOfBoxItem(BoxItem item)
    {
        string path = string.Empty;
        if (item.PathCollection == null)
        {
            path += item.OwnedBy.Name + "/" + item.Name;
            return path;
        }
        // With entries "All Files" and "Docs", the fold starts from an empty string and prefixes
        // each entry with "/", so it produces "/All Files/Docs". Adding the item name gives "/All
        // Files/Docs/a.txt", which has a leading slash, unlike the owner-based form.
        path = item.PathCollection.Entries
            .Aggregate(path, (current, entry) => current + "/" + entry.Name);

        path += "/" + item.Name;
        return path;
    }

     protected override async Task<File> CreateFileEntry(string scanId, StorageValidationResult validationResult, CancellationToken cancellationToken)
     {
         var boxFileValidationResult = (BoxFileValidationResult)validationResult;
         // A missing Size becomes 0, and missing content dates become DateTimeHelper.MinValueUtc.
         // The user's Login fills both EmailAddress and UserName. The source records the file id
         // and its parent folder id.
         return await CreateFile(scanId, boxFileValidationResult.File.Name, BuildPathOfBoxItem(boxFileValidationResult.File),
                boxFileValidationResult.File.Size ?? 0, boxFileValidationResult.File.Sha1,
                new FileOwner
                {
                    UserId = boxFileValidationResult.User.Id,
                    EmailAddress = boxFileValidationResult.User.Login,
                    FullName = boxFileValidationResult.User.Name,
                    UserName = boxFileValidationResult.User.Login
                }, boxFileValidationResult.File.ContentCreatedAt ?? DateTimeHelper.MinValueUtc,
                boxFileValidationResult.File.ContentModifiedAt ?? DateTimeHelper.MinValueUtc,
                new BoxFileSource
                {
                    FileId = boxFileValidationResult.File.Id,
                    ParentId = boxFileValidationResult.File.Parent.Id
                }, cancellationToken)
             .ConfigureAwait(false);
     }

     protected override async Task<List<StorageValidationResult>> GetValidationResults(ProcessFilePrerequisitesData processFilePrerequisitesData,
         CancellationToken cancellationToken)
     {
            var validationResults = new List<StorageValidationResult>();
         
            // Exactly one mode runs; the other input collection is ignored even if it holds
            // entries.
            switch (_processBoxFileParameters.FilterType)
            {
                case BoxFilterType.ByPath:
                    var pathValidationResults = await GetBoxFilePathsValidationResults(processFilePrerequisitesData.Storage, cancellationToken)
                        .ConfigureAwait(false);
                    validationResults.AddRange(pathValidationResults);
                    return validationResults;
                case BoxFilterType.ByIds:
                    var boxValidationResults = await GetBoxFileIdsValidationResults(processFilePrerequisitesData.Storage, cancellationToken)
                        .ConfigureAwait(false);
                    validationResults.AddRange(boxValidationResults);
                    return validationResults;
                // Any FilterType other than the two modes throws before any file is validated.
                default:
                    throw new ArgumentOutOfRangeException(nameof(_processBoxFileParameters.FilterType));
            }
     }

     protected override FileDiscoveryDetails CreateFileDiscoveryDetails(File file, StorageValidationResult validationResult)
     {
         var boxFileValidationResult = (BoxFileValidationResult)validationResult;

            // The resolved Box user travels with the file here, next to the database id.
            return new BoxFileDiscoveryDetails()
            {
                DbFileId = file.Id,
                User = boxFileValidationResult.User,
                BoxFile = boxFileValidationResult.File
            };
     }
}
