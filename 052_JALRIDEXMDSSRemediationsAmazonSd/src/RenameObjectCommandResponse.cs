/*
 * RenameObjectResult is set only on Success, and Exception only on Error.
 */
namespace jalridex.mdss.remediations.amazonsdk.service;

internal sealed class RenameObjectCommandResponse
{
    public RenameObjectResult RenameObjectResult { get; init; }
    public Exception Exception { get; init; }
    public RemediationResult RemediationResult { get; init; }
}
