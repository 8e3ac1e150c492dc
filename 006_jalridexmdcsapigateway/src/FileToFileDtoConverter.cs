/*
 * Assembles the full file DTO from a file model, its storage and its scan, plus optional Deep CDR
 * mapping data. The storage supplies the display path, location, type and name, and the scan
 * supplies only its name. Everything else comes from the file, with exception strings parsed into
 * messages by ExceptionParser. The Deep CDR flags combine the mapping result with whether the file
 * carries a sanitized version.
 */
using System.Collections.Generic;
using System.Linq;
using jalridex.mdcs.models;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.api.gateway
{
    internal static class FileToFileDtoConverter
    {
        public static FileDto Convert(File file, Storage storage, Scan scan, CdrFileMapping cdrFileMapping = null)
        {
            // Without a mapping, the result keeps its defaults, so the CDR flags below depend only
            // on the file itself.
            CdrFileMappingResult cdrFileMappingResult = new CdrFileMappingResult();
            if (cdrFileMapping != null)
            {
                cdrFileMappingResult = CdrFileMappingHelper.GetCdrMappingResult(cdrFileMapping, file);
            }

            // A file that carries a sanitized version counts as the original of a sanitized file,
            // and its sanitized copy is converted through FileBaseToFileBaseDto.
            var fileBaseDto = file.Remediation.DeepCdr.SanitizedFile != null
                ? FileBaseToFileBaseDto.Convert(file.Remediation.DeepCdr.SanitizedFile)
                : null;
            // In the Deep CDR block, IsSanitized needs the mapping to say sanitized and the file
            // to have no sanitized copy, while IsOriginalVersionOfSanitizedFile is true if either
            // source says so. For example, a mapping with IsSanitized true on a file that has a
            // sanitized copy reports IsSanitized false and IsOriginalVersionOfSanitizedFile true.
            // HasSanitizedFileBeenMoved is the OR of the mapping and the file. Result is always
            // Success, and Exception is always a new ExceptionDto.
            return new FileDto
            {
                Hash = file.Hash,
                Progress = file.Progress,
                Id = file.Id,
                Name = file.Name,
                Path = storage.Source.GetFilePathForDisplay(file.Path),
                StorageType = StorageTypeToStorageTypeDtoConverter.Convert(storage.StorageType),
                StorageName = storage.Name,
                StorageLocation = storage.Source.GetStorageLocation(),
                ScanName = scan.Name,
                FileOwner = new FileOwnerDto
                {
                    UserId = file.FileOwner.UserId,
                    UserName = file.FileOwner.UserName,
                    FullName = file.FileOwner.FullName,
                    EmailAddress = file.FileOwner.EmailAddress
                },
                ScanId = file.ScanId,
                ScanResult = file.ScanResult,
                Size = file.Size,
                ProcessingState = file.ProcessingState,
                Exception = GetExceptionDto(file.ExceptionDetails),
                Created = file.Created,
                LastModified = file.LastModified,
                DiscoveryStarted = file.DiscoveryStarted,
                FileProcessingDetails = new FileProcessingDetailsDto
                {
                    StreamingStartedTime = file.FileProcessingDetails.StreamingStartedTime,
                    StreamingCompletedTime = file.FileProcessingDetails.StreamingCompletedTime,
                    StreamingTimeSpanMs = file.FileProcessingDetails.StreamingTimeSpanMs,
                    ScanCompletedTime = file.FileProcessingDetails.ScanCompletedTime,
                    ProcessingTimeSpanMs = file.FileProcessingDetails.ProcessingTimeSpanMs
                },
                CoreEngines = file.CoreEngines,
                Remediation = new RemediationDto
                {
                    DeepCdr = new DeepCdrDto
                    {
                        IsSanitized = cdrFileMappingResult.IsSanitized && fileBaseDto == null,
                        IsOriginalVersionOfSanitizedFile = cdrFileMappingResult.IsOriginalVersionOfSanitizedFile || fileBaseDto != null,
                        DecryptStatus = file.Remediation.DeepCdr.DecryptStatus,
                        DeepCdrOriginalFileHandlingType = cdrFileMappingResult.DeepCdrOriginalFileHandlingType,
                        HasSanitizedFileBeenMoved = cdrFileMappingResult.HasSanitizedFileBeenMoved || file.Remediation.DeepCdr.HasSanitizedFileBeenMoved,
                        SanitizedFile = fileBaseDto,
                        SanitizationDetails = new SanitizationDetails
                        {
                            FailureCategory = file.ScanResult?.ProcessInfo?.PostProcessing?.SanitizationDetails?.FailureCategory,
                            Details = file.ScanResult?.ProcessInfo?.PostProcessing?.SanitizationDetails?.Details
                        }
                    },
                    IsDeleted = file.Remediation.IsDeleted,
                    IsMoved = file.Remediation.IsMoved,
                    IsTagged = file.Remediation.IsTagged,
                    PostActionFailedInformation = GetPostActionFailedInformationDto(file.Remediation.PostActionFailedInformation)
                },
                MetaDefenderCoreUrl = file.MetaDefenderCoreUrl,
                Result = FileBaseDto.ResultType.Success
            };
        }

        /// <summary>
        /// Keeps the raw string and adds the message that ExceptionParser extracts from it.
        /// </summary>
        private static ExceptionDto GetExceptionDto(string exceptionString)
        {
            return new ExceptionDto
            {
                ExceptionDetails = exceptionString,
                ExceptionMessage = ExceptionParser.GetExceptionMessage(exceptionString)
            };
        }

        /// <summary>
        /// Projects each failed post action lazily. A null sequence makes Select throw
        /// ArgumentNullException while the file DTO is being built.
        /// </summary>
        private static IEnumerable<PostActionFailedInformationDto> GetPostActionFailedInformationDto(IEnumerable<PostActionFailedInformation> postActionFailedInformation)
        {
            return postActionFailedInformation.Select(o => new PostActionFailedInformationDto
            {
                Exception = GetExceptionDto(o.Exception),
                PostActionType = o.PostActionType
            });
        }
    }
}
