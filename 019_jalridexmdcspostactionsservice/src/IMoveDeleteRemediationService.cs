/*
 * Contract for moving a source file to a remediation storage and returning the upload result, or
 * for deleting it from its source storage.
 */
using jalridex.mdcs.file.operations;
using jalridex.mdcs.models;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.post.actions.service;

public interface IMoveDeleteRemediationService
{
    Task<UploadFileResult> MoveFile(Storage sourceStorage, File sourceFile, MoveRemediationStorageConfig remediationStorageConfig, CancellationToken cancellationToken = default);
    Task DeleteFile(Storage sourceStorage, File sourceFile, CancellationToken cancellationToken = default);
}
