/*
 * Contract for CDR file mappings: recording a file's new storage and upload result, finding the
 * mapping that matches a file together with its file type, and removing it.
 */
using jalridex.mdcs.file.operations;
using jalridex.mdcs.models;

namespace jalridex.mdcs.post.actions.service;

internal interface IPostActionCdrFileMappingHelper
{
    Task UpdateFileMappingWithNewStorageDetails(FileBase sourceFile, string destinationStorageId, UploadFileResult uploadFileResult, CancellationToken cancellationToken = default);
    Task<(FileTypeEnum fileTypeEnum, CdrFileMapping cdrFileMapping)> GetFileCdrMappingMatch(FileBase fileBase);
    Task RemoveFileMapping(FileBase sourceFile, CancellationToken cancellationToken = default);
}
