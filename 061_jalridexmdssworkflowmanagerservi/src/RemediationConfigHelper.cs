/*
 * Checks and normalises remediation configuration JSON, and builds the stored configuration for
 * move or copy destinations. ValidateConfiguration picks a DTO type from the remediation type, or
 * from the handling type for the storage and file-outcome types. It then round-trips the JSON
 * through JsonParser: valid input comes back re-serialized from the DTO, and input the parser
 * turns into null comes back invalid with no text. ParseConfiguration encrypts the account
 * credentials in place before wrapping them with the destination in a move/copy DTO.
 * ResetRemediationTypeGroup clears the type and configuration of each given remediation through
 * the repository, one update at a time.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace jalridex.mdss.workflowmanager.service;

internal static class RemediationConfigHelper
{
    /// <summary>
    /// Validates the remediation configuration JSON by deserializing it into the DTO that matches
    /// the remediation type (or, for storage remediations, the handling type) and re-serializing it.
    /// Returns a tuple: (isValid, sanitized JSON) where sanitized JSON is set when the configuration is valid.
    /// </summary>
    internal static (bool IsValid, string? SanitizedConfiguration) ValidateConfiguration(RemediationType remediationType, RemediationHandlingType handlingType, string configuration)
    {
        // Example: S3 with handling type Move goes to ValidateHandlingTypeConfiguration and is
        // checked as MoveCopyRemediationConfigDto, while Tagging ignores handlingType entirely.
        switch (remediationType)
        {
            case RemediationType.Tagging:
                return ValidateGenericRemediation<TaggingRemediationConfigDto>(configuration);
            case RemediationType.DeepCdr:
                return ValidateGenericRemediation<DeepCdrRemediationConfigDto>(configuration);
            case RemediationType.CopyFile:
            case RemediationType.MoveFile:
            case RemediationType.AzureBlobStorage:
            case RemediationType.S3:
            case RemediationType.ScsiLocal:
            case RemediationType.AllowedFileRemediation:
            case RemediationType.BlockedFileRemediation:
            case RemediationType.AllowedSanitizedFileRemediation:
            case RemediationType.BlockedSanitizedFileRemediation:
            case RemediationType.DiscoveredFileRemediation:
                return ValidateHandlingTypeConfiguration(handlingType, configuration);
            case RemediationType.DeleteOriginalFile:
            case RemediationType.DeleteEmptyFoldersRemediation:
                // Both delete-style remediation types are checked against this same DTO type.
                return ValidateGenericRemediation<DeleteEmptyFoldersConfigDto>(configuration);
            case RemediationType.ScanFileVersions:
                return ValidateGenericRemediation<ScanFileVersionsRemediationConfigDto>(configuration);
            default:
                // Any remediation type not listed above, RemediationType.None included, throws
                // here instead of returning an invalid result.
                throw new ArgumentOutOfRangeException(nameof(remediationType), remediationType, null);
        }
    }

    /// <summary>
    /// Generic remediation validation - attempts to deserialize JSON into a specific DTO type.
    /// </summary>
    /// <typeparam name="T">The remediation config DTO type</typeparam>
    /// <param name="configuration">JSON configuration string</param>
    /// <param name="sanitizedConfig">Configuration returned when deserialization fails</param>
    /// <returns>Tuple indicating validity and sanitized configuration if needed</returns>
    private static (bool IsValid, string? SanitizedConfiguration) ValidateGenericRemediation<T>(string configuration, string? sanitizedConfig = null) where T : class
    {
        // A null result from the parser is the only failure this method checks for.
        var config = JsonParser<T>.Deserialize(configuration);
        if (config == null)
        {
            // No caller in this class passes sanitizedConfig, so invalid results from here carry
            // null.
            return (IsValid: false, SanitizedConfiguration: sanitizedConfig);
        }
        // Re-serialize the validated object so property names use canonical casing from DTO types.
        sanitizedConfig = JsonParser<T>.Serialize(config);
        return (IsValid: true, SanitizedConfiguration: sanitizedConfig);
    }

    private static (bool IsValid, string? SanitizedConfiguration) ValidateHandlingTypeConfiguration(RemediationHandlingType handlingType, string configuration)
    {
        // Stays null on every failure path, so an invalid handling-type configuration never
        // returns text.
        string? serialized = null;
        switch (handlingType)
        {
            case RemediationHandlingType.Delete:
                var deleteConfig = JsonParser<DeleteRemediationConfigDto>.Deserialize(configuration);
                if (deleteConfig == null)
                {
                    return (IsValid: false, SanitizedConfiguration: serialized);
                }
                serialized = JsonParser<DeleteRemediationConfigDto>.Serialize(deleteConfig);
                return (IsValid: true, SanitizedConfiguration: serialized);

            case RemediationHandlingType.Move:
            // Move and Copy share one DTO, so a configuration that is valid for one is also valid
            // for the other.
            case RemediationHandlingType.Copy:
                var moveCopyConfig = JsonParser<MoveCopyRemediationConfigDto>.Deserialize(configuration);
                if (moveCopyConfig == null)
                {
                    return (IsValid: false, SanitizedConfiguration: serialized);
                }
                serialized = JsonParser<MoveCopyRemediationConfigDto>.Serialize(moveCopyConfig);
                return (IsValid: true, SanitizedConfiguration: serialized);

            case RemediationHandlingType.Keep:
                var keepConfig = JsonParser<KeepRemediationConfigDto>.Deserialize(configuration);
                if (keepConfig == null)
                {
                    return (IsValid: false, SanitizedConfiguration: serialized);
                }
                serialized = JsonParser<KeepRemediationConfigDto>.Serialize(keepConfig);
                return (IsValid: true, SanitizedConfiguration: serialized);

            default:
                // A handling type other than Delete, Move, Copy or Keep throws, even when the
                // remediation type itself was accepted.
                throw new ArgumentOutOfRangeException(nameof(handlingType), handlingType, null);
        }
    }
    /// <summary>
    /// Overwrites accountDto.Credentials with the encrypted form, so after the call the caller's
    /// object no longer holds the credentials it passed in.
    /// </summary>
    internal static string? ParseConfiguration(NewStorage destinationStorage, bool keepFolderStructure, string? userId, AccountDto accountDto, IManagedAesFactory managedAesFactory)
    {
        return ParseConfigurationInternal(destinationStorage, keepFolderStructure, userId, accountDto, managedAesFactory);
    }

    private static string ParseConfigurationInternal(NewStorage destinationStorage, bool keepFolderStructure, string? userId, AccountDto accountDto, IManagedAesFactory managedAesFactory)
    {
        // Credentials are processed before the DTO is built so that the serialized JSON carries
        // the encrypted value rather than the one received.
        string sanitizedCredential = CredentialHelper.ProcessCredentials(accountDto.Credentials, managedAesFactory, CredentialAction.Encrypt);
        accountDto.Credentials = sanitizedCredential;
        var config = new MoveCopyRemediationConfigDto
        {
            DestinationStorageInformation = destinationStorage,
            DestinationAccountInformation = accountDto,
            KeepFolderStructure = keepFolderStructure,
            UserId = userId
        };
        return JsonParser<MoveCopyRemediationConfigDto>.Serialize(config);
    }

    /// <summary>
    /// Resets the <c>Type</c>, <c>EnumValue</c> and <c>Configuration</c> columns for every
    /// remediation of the given group.
    /// </summary>
    internal static async Task ResetRemediationTypeGroup(List<Remediation> remediations, IRemediationsRepository remediationsRepository, CancellationToken cancellationToken)
    {
        // An empty list makes no repository calls. Each update is awaited before the next one
        // starts, so earlier rows are already reset if a later one throws or is cancelled.
        foreach (var remediation in remediations)
        {
            await remediationsRepository.Update(remediation.Id, r => r
                .SetProperty(p => p.Type, RemediationType.None)
                .SetProperty(p => p.Configuration, (string?)null), cancellationToken);
        }
    }
}
