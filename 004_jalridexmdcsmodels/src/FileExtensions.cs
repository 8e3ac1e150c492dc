/*
 * Extension helpers over FileBase and File that format a log line, test for zero size and derive
 * new file records. CloneToFileBase makes a record for a copy at a new path, choosing owner and
 * source by whether the target storage type matches the source. GetSanitizedFileFromOriginalFile
 * turns a file's DeepCdr sanitized copy into a standalone File.
 */
using System;
using jalridex.mdcs.common;
using MongoDB.Bson;

namespace jalridex.mdcs.models
{
    public static class FileExtensions
    {
        /// <summary>
        /// Adds the Id only when IsNullOrWhiteSpace reports it as not blank. For example, with Name
        /// "a.txt", Path "/x", Hash "h", Size 5 and no Id, the result is "a.txt (Path: /x; Hash: h;
        /// Size: 5)".
        /// </summary>
        public static string GetLogInfo(this FileBase file)
        {
            return file.Id.IsNullOrWhiteSpace()
                ? $"{file.Name} (Path: {file.Path}; Hash: {file.Hash}; Size: {file.Size})"
                : $"{file.Name} (Path: {file.Path}; Hash: {file.Hash}; Id: {file.Id}; Size: {file.Size})";
        }
        /// <summary>
        /// Only a Size of exactly zero counts as empty.
        /// </summary>
        public static bool IsEmpty(this FileBase file) => file.Size == 0;

        /// <summary>
        /// The clone always gets a fresh ObjectId and keeps ScanId, Hash and Size. Same storage
        /// type: owner and source come from DeepCopy on the original's. Different type: a blank
        /// FileOwner and a new source for the target protocol. Only FileBase fields are set, so
        /// processing data such as remediation or scan result is not carried over.
        /// </summary>
        public static FileBase CloneToFileBase(this File originalFile, string newFilePath, string newFileName, StorageProtocolType newStorageProtocolType, bool isDestinationStorageTypeSameAsSource)
        {
            return new FileBase
            {
                Id = ObjectId.GenerateNewId().ToString(),
                Name = newFileName,
                Path = newFilePath,
                ScanId = originalFile.ScanId,
                Hash = originalFile.Hash,
                FileOwner = isDestinationStorageTypeSameAsSource
                    ? originalFile.FileOwner.DeepCopy()
                    : new FileOwner(),
                FileSource = isDestinationStorageTypeSameAsSource
                    ? originalFile.FileSource.DeepCopy()
                    : GetNewFileSource(newStorageProtocolType),
                Size = originalFile.Size
            };
        }

        /// <summary>
        /// Maps five protocols to empty source types; any other value throws
        /// ArgumentOutOfRangeException, which then fails CloneToFileBase for a different target
        /// type.
        /// </summary>
        private static FileSource GetNewFileSource(StorageProtocolType newStorageProtocolType)
        {
            return newStorageProtocolType switch
            {
                StorageProtocolType.AwsSdk => new AmazonS3FileSource(),
                StorageProtocolType.GraphSdk => new OneDriveFileSource(),
                StorageProtocolType.BoxSdk => new BoxFileSource(),
                StorageProtocolType.Smb => new SmbFileSource(),
                StorageProtocolType.AzureBlobSdk => new AzureBlobFileSource(),
                _ => throw new ArgumentOutOfRangeException(nameof(newStorageProtocolType))
            };
        }

        /// <summary>
        /// Every field comes from Remediation.DeepCdr.SanitizedFile, with owner and source assigned
        /// directly, not via DeepCopy. The new Remediation only records IsMoved from
        /// HasSanitizedFileBeenMoved; the other File properties keep their defaults.
        /// </summary>
        public static File GetSanitizedFileFromOriginalFile(this File originalFile)
        {
            return new File
            {
                Id = originalFile.Remediation.DeepCdr.SanitizedFile.Id,
                ScanId = originalFile.Remediation.DeepCdr.SanitizedFile.ScanId,
                Name = originalFile.Remediation.DeepCdr.SanitizedFile.Name,
                Path = originalFile.Remediation.DeepCdr.SanitizedFile.Path,
                Hash = originalFile.Remediation.DeepCdr.SanitizedFile.Hash,
                FileOwner = originalFile.Remediation.DeepCdr.SanitizedFile.FileOwner,
                FileSource = originalFile.Remediation.DeepCdr.SanitizedFile.FileSource,
                Size = originalFile.Remediation.DeepCdr.SanitizedFile.Size,
                Remediation = new Remediation { IsMoved = originalFile.Remediation.DeepCdr.HasSanitizedFileBeenMoved }
            };
        }
    }
}
