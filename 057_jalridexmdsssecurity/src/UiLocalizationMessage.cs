/*
 * Pairs localization keys with English texts for key rotation and single user session results.
 * Each key constant in the first class shares its name with a message constant in the second, six
 * pairs in all.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.security;

[ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
public static class UiLocalizationKey
{
    /// <summary>
    /// The prefix is joined at compile time, so EncryptionKeyGenerated becomes
    /// "REST_API_MSG_KEY_GENERATED".
    /// </summary>
    private const string RestApiMsg = "REST_API_MSG_";

    public const string EncryptionKeyGenerated = RestApiMsg + "KEY_GENERATED";
    public const string EncryptionKeyRotationStarted = RestApiMsg + "KEY_ROTATION_STARTED";
    public const string ProcessesRunningOrScheduled = RestApiMsg + "PROCESSES_RUNNING_OR_SCHEDULED";
    public const string EncryptionKeyRotationInProgress = RestApiMsg + "KEY_ROTATION_IN_PROGRESS";
    
    /// <summary>
    /// Key text shortens the constant name, giving
    /// "REST_API_MSG_FAILED_UPDATE_SINGLE_USER_SESSION"; renaming the constant leaves the key
    /// string unchanged.
    /// </summary>
    public const string FailedToUpdateSingleUserSession = RestApiMsg + "FAILED_UPDATE_SINGLE_USER_SESSION";
    public const string FailedToGetSingleUserSession = RestApiMsg + "FAILED_GET_SINGLE_USER_SESSION";
}

/// <summary>
/// Constants here match UiLocalizationKey name for name; a constant added to one class has no
/// counterpart unless added to the other too.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
public static class UiLocalizationMessage
{
    
    public const string EncryptionKeyGenerated = "No existing key found. A new encryption key has been generated and saved.";
    public const string EncryptionKeyRotationStarted = "Encryption key rotation process has been started. Data will be re-encrypted in the background.";
    public const string ProcessesRunningOrScheduled = "There are processes running or scheduled. Please stop them before generating a new encryption key.";
    public const string EncryptionKeyRotationInProgress = "Encryption key rotation process is already in progress. Please wait for it to complete before generating a new key.";
    
    public const string FailedToUpdateSingleUserSession = "Failed to update Single User Session";
    public const string FailedToGetSingleUserSession = "Failed to get Single User Session";
}
