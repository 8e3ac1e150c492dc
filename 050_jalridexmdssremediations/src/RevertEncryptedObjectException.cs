/*
 * Lists the outcomes of reverting an encrypted object and carries a failed one in an exception
 * whose message shows it.
 */
namespace jalridex.mdss.remediations;

/// <summary>
/// Why reverting an encrypted object failed.
/// </summary>
public enum RevertEncryptedObjectResult
{
    Success,
    Failed,
    FailedToDecrypt,
    ObjectMissing,
    /// <summary>
    /// Same value as ObjectMissing, so the two names compare equal.
    /// </summary>
    MissingEncryptedFile = ObjectMissing,
    EndpointError,
}

public sealed class RevertEncryptedObjectException(RevertEncryptedObjectResult result)
    : Exception($"Failed to revert the encrypted object: {result}")
{
    public RevertEncryptedObjectResult Result { get; } = result;
}
