namespace jalridex.mdss.remediations.amazonsdk.service;

/// <summary>
/// Moves the original aside (temporary name) before its sanitized copy is uploaded in its place.
/// </summary>
internal interface ISanitizerHelper
{
    Task<RenameObjectCommandResponse> RenameOriginalObject(RenameOriginalData renameOriginalData, CancellationToken cancellationToken = default);
}
