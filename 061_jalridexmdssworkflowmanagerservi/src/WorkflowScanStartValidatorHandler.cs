/*
 * Validates, through MediatR, whether a scan of one storage unit may start under a given workflow.
 * Handle loads the source storage and then the workflow from cached providers, walks the
 * workflow's remediations in order, and stops at the first failure with an error response whose
 * message parameters name the workflow, remediation, storage or protocol type involved. Each
 * remediation is first checked against the workflow's supported technologies. For Move or Copy,
 * its JSON configuration is then parsed and the destination is checked for an enabled protocol
 * module and for pointing back at the source. If every remediation passes, a Success response is
 * returned.
 */
using MediatR;
using System.Linq;
using System.Text.Json;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal class WorkflowScanStartValidatorHandler : IRequestHandler<WorkflowScanStartValidatorRequest, WorkflowScanStartValidatorResponse>
{
    private readonly IExtendedCachedProvider<WorkflowCacheDto, Workflow> _workflowCachedProvider;
    private readonly IReadCachedProvider<NewStorage> _storageCachedProvider;
    /// <summary>
    /// Keys for ResponseMessageParams; every error path adds one or more of them so the caller can
    /// tell which entity failed.
    /// </summary>
    private const string WorkflowIdParameter = "workflowId";
    private const string RemediationIdParameter = "remediationId";
    private const string StorageIdParameter = "storageId";
    private const string ProtocolTypeParameter = "protocolType";

    public WorkflowScanStartValidatorHandler(ICachedProviderFactory cachedProviderFactory, IReadCachedProvider<NewStorage> storageCachedProvider)
    {
        // The workflow provider is built by the factory, while the storage provider is injected
        // directly and rejected with ArgumentNullException when null.
        _workflowCachedProvider = cachedProviderFactory.CreateWorkflowCachedProvider();
        _storageCachedProvider = storageCachedProvider ?? throw new ArgumentNullException(nameof(storageCachedProvider));
    }

    /// <summary>
    /// This method is used to validate the start of a new scan job for a storage service.
    /// The required validations are:
    ///  - Circular dependency between the storage unit and the destination storage in Move/Copy remediation. This will ensure that a scan job will not trigger another scan job
    /// </summary>
    public async Task<WorkflowScanStartValidatorResponse> Handle(WorkflowScanStartValidatorRequest request, CancellationToken cancellationToken)
    {
        // The token is checked only once on entry; after that it is just passed on to the cached
        // providers.
        cancellationToken.ThrowIfCancellationRequested();

        // The storage lookup comes first, so a missing storage is reported before the workflow is
        // loaded at all.
        var sourceStorage = await GetStorage(request.StorageId, cancellationToken);

        if (sourceStorage == null)
        {
            // This error carries the requested storage id under the storageId key.
            var notFoundResponse = CreateErrorResponse("REST_API_MSG_UNABLE_TO_GET_SCAN_CONFIGURATION_NOT_FOUND",
                "We were unable to retrieve the workflow. It could not be found.");
            notFoundResponse.ResponseMessageParams.Add(StorageIdParameter, request.StorageId);

            return notFoundResponse;
        }

        var workflow = await _workflowCachedProvider.GetById(request.WorkflowId, cancellationToken);

        // The workflow counts as not found when it is missing, has no remediation list, or has
        // ScanProcessFlow None together with no supported technologies. A workflow with another
        // flow and null technologies still continues, and the DeepCdr check then handles the null.
        if (workflow?.Remediations == null || (workflow.ScanProcessFlow == ScanProcessFlowDto.None && workflow.WorkflowSupportedTechnologies == null))
        {
            var notFoundResponse = CreateErrorResponse("REST_API_MSG_UNABLE_TO_GET_SCAN_CONFIGURATION_NOT_FOUND",
                "We were unable to retrieve the workflow. It could not be found.");
            notFoundResponse.ResponseMessageParams.Add(WorkflowIdParameter, request.WorkflowId);

            return notFoundResponse;
        }

        // Remediations are checked in list order, and the first failing one decides the response;
        // an empty list goes straight to Success.
        foreach (var remediation in workflow.Remediations)
        {
            // A remediation that fails the technology check gets an error chosen by its type, plus
            // its workflow id and its own id.
            if (!VerifyRemediationIsValid(remediation, workflow.WorkflowSupportedTechnologies))
            {
                var errorResponse = ComposeErrorValidationMessage(remediation);
                errorResponse.ResponseMessageParams.Add(WorkflowIdParameter, remediation.WorkflowId);
                errorResponse.ResponseMessageParams.Add(RemediationIdParameter, remediation.Id);
                return errorResponse;
            }

            // Reached only after the technology check passes, so each call reports at most one
            // failure.
            var (isValid, validationError) = ValidateDestinationStorage(remediation, sourceStorage);
            if (!isValid)
            {
                return validationError!;
            }
        }

        return new WorkflowScanStartValidatorResponse
        {
            Result = HandlerResponse.ResultType.Success
        };
    }

    #region Private Methods - Validation
    /// <summary>
    /// Returns (true, null) for every remediation other than Move or Copy. For those two, it
    /// returns the first of three failures: an unparsable configuration, a disabled destination
    /// protocol module, or a circular dependency.
    /// </summary>
    private static (bool isValid, WorkflowScanStartValidatorResponse? errorResponse) ValidateDestinationStorage(
        RemediationDto remediation,
        NewStorage sourceStorage)
    {
        if (remediation.HandlingType is not (RemediationHandlingType.Move or RemediationHandlingType.Copy))
        {
            return (true, null);
        }

        // The configuration is a JSON string; a null parse result is reported as an invalid
        // configuration.
        var remediationConfig = JsonParser<MoveCopyRemediationConfigDto>.Deserialize(remediation.Configuration);
        if (remediationConfig == null)
        {
            var errorResponse = CreateErrorResponse("REST_API_MSG_INVALID_REMEDIATION_CONFIGURATION", "Remediation configuration is invalid");
            errorResponse.ResponseMessageParams.Add(WorkflowIdParameter, remediation.WorkflowId);
            errorResponse.ResponseMessageParams.Add(RemediationIdParameter, remediation.Id);

            return (false, errorResponse);
        }

        // The destination protocol type is cast to its integer value and looked up in the list of
        // enabled modules; the error carries the protocol type as text.
        if (!CommonEnvironmentVariable.EnabledModules.Contains((int)remediationConfig.DestinationStorageInformation.StorageType.ProtocolType))
        {
            var errorResponse = CreateErrorResponse("REST_API_MSG_DESTINATION_PROTOCOL_TYPE_NOT_ENABLED",
                "At least one of this workflow's destination storage modules is not enabled");
            errorResponse.ResponseMessageParams.Add(WorkflowIdParameter, remediation.WorkflowId);
            errorResponse.ResponseMessageParams.Add(RemediationIdParameter, remediation.Id);
            errorResponse.ResponseMessageParams.Add(ProtocolTypeParameter, $"{remediationConfig.DestinationStorageInformation.StorageType.ProtocolType}");
            return (false, errorResponse);
        }

        // The first tuple value is true when there is no circular dependency; false carries the
        // error response to return.
        var (isValid, validationError) = ValidateCircularDependency(sourceStorage, remediationConfig, remediation);
        if (!isValid)
        {
            return (isValid, validationError);
        }

        return (true, null);
    }
    /// <summary>
    /// A null result from the storage cache is turned into the not-found error by Handle.
    /// </summary>
    private async Task<NewStorage?> GetStorage(string storageId, CancellationToken cancellationToken)
    {
        return await _storageCachedProvider.GetById(storageId, cancellationToken);
    }

    /// <summary>
    /// Runs two independent tests, and either one reports a circular dependency. For the four
    /// listed vendor types, the test is the same user and the same folder on both sides; for any
    /// vendor, it is a destination storage id equal to the source storage id.
    /// </summary>
    private static (bool isValid, WorkflowScanStartValidatorResponse? errorResponse) ValidateCircularDependency(
        NewStorage sourceStorage,
        MoveCopyRemediationConfigDto remediationConfig,
        RemediationDto remediation)
    {
        // Only these four vendor types take the user and folder comparison.
        if (sourceStorage.StorageType.VendorType is StorageVendorType.SharepointOnline or StorageVendorType.Onedrive or StorageVendorType.Box or StorageVendorType.SharepointOnline_Ondemand)
        {
            // The user id comes from the source storage's JSON and is compared with the
            // remediation configuration's UserId, not with anything in the destination's JSON.
            var sourceUserId = GetUserId(sourceStorage.Source, sourceStorage.StorageType.VendorType);
            var sourceFolderPath = GetFolderPath(sourceStorage.Source, sourceStorage.StorageType.VendorType);

            // The destination folder is read using the destination's own vendor type. A
            // destination outside the four handled types therefore yields null, which cannot equal
            // a source folder string.
            var destinationFolderPath = GetFolderPath(remediationConfig.DestinationStorageInformation.Source, remediationConfig.DestinationStorageInformation.StorageType.VendorType);
            // Matching is ordinal and case-sensitive. Example: source user "u1" with folder
            // "/Docs", configuration UserId "u1" and destination folder "/Docs" is circular, while
            // destination "/docs" or user "U1" is not. An empty source user id skips this test.
            if (!string.IsNullOrEmpty(sourceUserId) &&
                string.Equals(sourceUserId, remediationConfig.UserId, StringComparison.Ordinal) &&
                string.Equals(sourceFolderPath, destinationFolderPath, StringComparison.Ordinal))
            {
                return (false, ComposeCircularDependencyErrorMessage(remediation, sourceStorage.Id));
            }
        }

        // Equal destination and source ids count as circular whatever the vendor type.
        if (!string.Equals(remediationConfig.DestinationStorageInformation.Id, sourceStorage.Id, StringComparison.Ordinal))
        {
            return (true, null);
        }

        return (false, ComposeCircularDependencyErrorMessage(remediation, sourceStorage.Id));
    }

    /// <summary>
    /// Returns null for blank input or an unhandled vendor type, but an empty string when the JSON
    /// parses to null, so these two cases compare as unequal.
    /// </summary>
    private static string? GetFolderPath(string? serializedSourceMessage, StorageVendorType vendorType)
    {
        if (string.IsNullOrWhiteSpace(serializedSourceMessage))
        {
            return null;
        }

        return vendorType switch
        {
            StorageVendorType.SharepointOnline => GetSharePointFolderLocation(serializedSourceMessage),
            StorageVendorType.Onedrive => GetOneDriveFolderLocation(serializedSourceMessage),
            StorageVendorType.Box => GetBoxFolderPath(serializedSourceMessage),
            StorageVendorType.SharepointOnline_Ondemand => GetSharepointOnPremFolderLocation(serializedSourceMessage),
            _ => null
        };
    }

    /// <summary>
    /// SharePoint Online and OneDrive both parse a GraphSource and read its FolderLocation.
    /// </summary>
    private static string? GetSharePointFolderLocation(string serializedSourceMessage)
    {
        var graphSource = JsonParser<GraphSource>.Deserialize(serializedSourceMessage);
        return graphSource?.FolderLocation ?? string.Empty;
    }

    private static string? GetOneDriveFolderLocation(string serializedSourceMessage)
    {
        var graphSource = JsonParser<GraphSource>.Deserialize(serializedSourceMessage);
        return graphSource?.FolderLocation ?? string.Empty;
    }

    /// <summary>
    /// Box parses a BoxSource and reads FolderPath rather than FolderLocation.
    /// </summary>
    private static string? GetBoxFolderPath(string serializedSourceMessage)
    {
        var boxSource = JsonParser<BoxSource>.Deserialize(serializedSourceMessage);
        return boxSource?.FolderPath ?? string.Empty;
    }

    private static string? GetSharepointOnPremFolderLocation(string serializedSourceMessage)
    {
        var sharepointOnPremSource = JsonParser<SharepointOnPremSource>.Deserialize(serializedSourceMessage);
        return sharepointOnPremSource?.FolderLocation ?? string.Empty;
    }

    /// <summary>
    /// Mirrors GetFolderPath, except that a null parse result gives null rather than an empty
    /// string, which the caller treats as a missing user id.
    /// </summary>
    private static string? GetUserId(string? serializedSourceMessage, StorageVendorType vendorType)
    {
        if (string.IsNullOrWhiteSpace(serializedSourceMessage))
        {
            return null;
        }

        return vendorType switch
        {
            StorageVendorType.SharepointOnline => GetSharePointUserId(serializedSourceMessage),
            StorageVendorType.Onedrive => GetOneDriveUserId(serializedSourceMessage),
            StorageVendorType.Box => GetBoxUserId(serializedSourceMessage),
            StorageVendorType.SharepointOnline_Ondemand => GetSharepointOnPremUserId(serializedSourceMessage),
            _ => null
        };
    }

    /// <summary>
    /// SharePoint Online takes the Member's Id, whereas OneDrive takes UserInfo.UserId.
    /// </summary>
    private static string? GetSharePointUserId(string serializedSourceMessage)
    {
        var graphSource = JsonParser<GraphSource>.Deserialize(serializedSourceMessage);
        return graphSource?.Member.Id;
    }

    private static string? GetOneDriveUserId(string serializedSourceMessage)
    {
        var graphSource = JsonParser<GraphSource>.Deserialize(serializedSourceMessage);
        return graphSource?.UserInfo?.UserId;
    }

    private static string? GetBoxUserId(string serializedSourceMessage)
    {
        var boxSource = JsonParser<BoxSource>.Deserialize(serializedSourceMessage);
        return boxSource?.UserId;
    }

    /// <summary>
    /// For SharepointOnline_Ondemand, the value compared as the user id is the DocumentLibrary
    /// field.
    /// </summary>
    private static string? GetSharepointOnPremUserId(string serializedSourceMessage)
    {
        var sharepointOnPremSource = JsonParser<SharepointOnPremSource>.Deserialize(serializedSourceMessage);
        return sharepointOnPremSource?.DocumentLibrary;
    }
    #endregion

    #region Private Methods - Response Composition
    /// <summary>
    /// Builds the same-storage error, with the workflow, remediation and source storage ids as
    /// parameters.
    /// </summary>
    private static WorkflowScanStartValidatorResponse ComposeCircularDependencyErrorMessage(RemediationDto remediation, string sourceStorageId)
    {
        var errorResponse = CreateErrorResponse("REST_API_MSG_SAME_STORAGE_NOT_ALLOWED",
            "The source and destination storage units must be different. Circular dependencies are not allowed.");
        errorResponse.ResponseMessageParams.Add(WorkflowIdParameter, remediation.WorkflowId);
        errorResponse.ResponseMessageParams.Add(RemediationIdParameter, remediation.Id);
        errorResponse.ResponseMessageParams.Add(StorageIdParameter, sourceStorageId);

        return errorResponse;
    }

    /// <summary>
    /// Only DeepCdr can fail here. With no supported-technologies data it passes only when the
    /// remediation is disabled; otherwise IsValid decides. Every other type passes.
    /// </summary>
    private static bool VerifyRemediationIsValid(RemediationDto remediation, WorkflowSupportedTechnologiesDto supportedTechnologies)
    {
        return remediation.Type switch
        {
            RemediationType.DeepCdr => supportedTechnologies == null ? !remediation.IsEnabled : IsValid(remediation, supportedTechnologies.DeepCdr),
            RemediationType.ApplyWatermark or RemediationType.FileSanitization => true,
            RemediationType.PasswordDecryption => true,
            _ => true,
        };
    }
    private static bool IsValid(RemediationDto remediation, SupportedTechnologyDto supportedTechnology)
    {
        // Disabled remediations always pass. Enabled ones need the technology status to be
        // Installed or Obsolete, and any other status fails.
        return !remediation.IsEnabled || supportedTechnology.Status is TechnologyStatusDto.Installed or TechnologyStatusDto.Obsolete;
    }


    /// <summary>
    /// DeepCdr gets its own key; any other type falls back to a generic error key.
    /// </summary>
    private static WorkflowScanStartValidatorResponse ComposeErrorValidationMessage(RemediationDto remediation)
    {
        return remediation.Type switch
        {
            RemediationType.DeepCdr => CreateErrorResponse("REST_API_MSG_DEEP_CDR_NOT_ENABLED", "Can not configure DeepCdr Remediation. Workflow technology DeepCdr is not enabled."),
            _ => CreateErrorResponse("REST_API_MSG_AN_ERROR_OCCURRED", "An error occurred")
        };
    }
    /// <summary>
    /// Shared factory for Error responses; callers add message parameters afterwards.
    /// </summary>
    private static WorkflowScanStartValidatorResponse CreateErrorResponse(string key, string message)
    {
        return new WorkflowScanStartValidatorResponse
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseKey = key,
            ResponseMessage = message
        };
    }
    #endregion
}
