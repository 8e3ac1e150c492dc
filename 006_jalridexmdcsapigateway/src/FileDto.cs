/*
 * Describes a scanned file in responses. FileBaseDto holds identity, location, hash, size and
 * owner, and FileDto adds scan, storage, timing and remediation detail. Remediation nests the Deep
 * CDR state and the post actions that failed. CdrFileMappingHelper derives that Deep CDR state
 * from a CDR mapping by comparing paths and storage ids, and returns it as a result whose flags
 * match DeepCdrDto's.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public class FileBaseDto : RestResponse
    {
        /// <summary>
        /// Hides the base ResultType. It is internal and not serialized, and covers a missing file,
        /// a missing scan for the file or a missing storage for it.
        /// </summary>
        internal new enum ResultType
        {
            Success,
            FailedFileNotFound,
            FailedScanForFileNotFound,
            FailedStorageForFileNotFound
        }

        internal new ResultType Result { get; init; }

        [DataMember] public string Id { get; set; }
        [DataMember] public string ScanId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Path { get; set; }
        [DataMember] public string Hash { get; set; }
        [DataMember] public long Size { get; set; }
        [DataMember] public FileOwnerDto FileOwner { get; set; }
    }

    [DataContract]
    public sealed class FileDto : FileBaseDto
    {
        [DataMember] public Progress Progress { get; set; }
        [DataMember] public StorageTypeDto StorageType { get; set; }
        [DataMember] public string StorageName { get; set; }
        [DataMember] public string StorageLocation { get; set; }
        [DataMember] public string ScanName { get; set; }
        [DataMember] public CoreScanResult ScanResult { get; set; }
        [DataMember] public ProcessingState ProcessingState { get; set; }
        [DataMember] public ExceptionDto Exception { get; set; }
        [DataMember] public DateTime Created { get; set; }
        [DataMember] public DateTime LastModified { get; set; }
        [DataMember] public DateTime DiscoveryStarted { get; set; }
        [DataMember] public FileProcessingDetailsDto FileProcessingDetails { get; set; }
        [DataMember] public IEnumerable<CoreEngine> CoreEngines { get; set; }
        [DataMember] public RemediationDto Remediation { get; set; }
        [DataMember] public string MetaDefenderCoreUrl { get; set; }
    }

    [DataContract]
    public sealed class FileOwnerDto
    {
        [DataMember] public string UserId { get; set; }
        [DataMember] public string UserName { get; set; }
        [DataMember] public string FullName { get; set; }
        [DataMember] public string EmailAddress { get; set; }
    }

    [DataContract]
    public sealed class FileProcessingDetailsDto
    {
        [DataMember] public DateTime StreamingStartedTime { get; set; }
        [DataMember] public DateTime StreamingCompletedTime { get; set; }
        [DataMember] public long StreamingTimeSpanMs { get; set; }
        [DataMember] public DateTime ScanCompletedTime { get; set; }
        [DataMember] public long ProcessingTimeSpanMs { get; set; }
    }

    [DataContract]
    public sealed class RemediationDto
    {
        [DataMember] public DeepCdrDto DeepCdr { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
        [DataMember] public bool IsMoved { get; set; }
        [DataMember] public bool IsTagged { get; set; }
        [DataMember] public IEnumerable<PostActionFailedInformationDto> PostActionFailedInformation { get; set; }
    }

    [DataContract]
    public sealed class DeepCdrDto
    {
        [DataMember] public bool IsSanitized { get; set; }
        [DataMember] public bool IsOriginalVersionOfSanitizedFile { get; set; }
        [DataMember] public DecryptStatus DecryptStatus { get; set; }
        /// <summary>
        /// Nullable here, although GetCdrMappingResult always fills in a value.
        /// </summary>
        [DataMember] public DeepCdrOriginalFileHandlingType? DeepCdrOriginalFileHandlingType { get; set; }
        [DataMember] public bool HasSanitizedFileBeenMoved { get; set; }
        /// <summary>
        /// Typed as the base DTO, so the sanitized copy carries only identity, path, hash, size and
        /// owner.
        /// </summary>
        [DataMember] public FileBaseDto SanitizedFile { get; set; }
        [DataMember] public SanitizationDetails SanitizationDetails { get; set; }
    }

    [DataContract]
    public sealed class PostActionFailedInformationDto
    {
        [DataMember] public ExceptionDto Exception { get; set; }
        [DataMember] public PostActionType PostActionType { get; set; }
    }

    /// <summary>
    /// Holds the four Deep CDR flags computed for one file, named like DeepCdrDto's flags.
    /// </summary>
    internal sealed class CdrFileMappingResult
    {
        public bool IsSanitized { get; init; }
        public bool IsOriginalVersionOfSanitizedFile { get; init; }
        public DeepCdrOriginalFileHandlingType? DeepCdrOriginalFileHandlingType { get; init; }
        public bool HasSanitizedFileBeenMoved { get; init; }
    }

    internal static class CdrFileMappingHelper
    {
        /// <summary>
        /// Places the file in its CDR mapping: the sanitized copy, or the original that was kept or encrypted.
        /// </summary>
        public static CdrFileMappingResult GetCdrMappingResult(CdrFileMapping mapping, models.File file)
        {
            // Matches on Path alone, ignoring storage. A file is the sanitized one when its path
            // equals the sanitized file's path. When there is no sanitized file the left side is
            // null, so a file with a non-null path is not sanitized.
            bool isSanitized = mapping.SanitizedFile?.Path == file.Path;
            // Example: an original on storage A, a sanitized copy on storage B, no encrypted file.
            // For the original this gives IsSanitized false, IsOriginalVersionOfSanitizedFile
            // true, handling Keep and HasSanitizedFileBeenMoved true. The handling type is read
            // from what the mapping still holds: an encrypted file means Encrypt even if the
            // original remains, an original alone means Keep, neither means Delete. "Moved" needs
            // both the sanitized and the original file, with different StorageId values. When the
            // original is gone it is false whatever the storages are.
            return new CdrFileMappingResult
            {
                IsSanitized = isSanitized,
                IsOriginalVersionOfSanitizedFile = !isSanitized && mapping.SanitizedFile != null,
                DeepCdrOriginalFileHandlingType = mapping.EncryptedFile != null ? models.DeepCdrOriginalFileHandlingType.Encrypt
                    : mapping.OriginalFile != null ? models.DeepCdrOriginalFileHandlingType.Keep : models.DeepCdrOriginalFileHandlingType.Delete,
                HasSanitizedFileBeenMoved = mapping.SanitizedFile != null && mapping.OriginalFile != null
                    && mapping.SanitizedFile.StorageId != mapping.OriginalFile.StorageId
            };
        }
    }
}
