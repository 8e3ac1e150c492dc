/*
 * Decides whether a storage can be accepted while existing workflows use it as a copy or move
 * destination. Handle checks only OneDrive, Box, SharePoint and SharePoint on-prem storages. It
 * requests workflows for the tenant over the event bus, derives the storage's user and group from
 * its source JSON, and hands each workflow to ValidateWorkflow. ValidateWorkflow compares those
 * values with every copy or move remediation that targets this storage, then asks the event bus to
 * enumerate the storage's content for the configured user. The first failure found stops the scan
 * and is returned; otherwise the result is success.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service
{
    using WorkflowDto = jalridex.mdss.core.infrastructure.WorkflowDto;
    internal sealed class ValidateStorageAsWorkflowsDestinationCommandHandler : IRequestHandler<ValidateStorageAsWorkflowsDestinationCommandRequest, ValidateStorageAsWorkflowsDestinationResponse>
    {
        /// <summary>
        /// The event bus carries both RPCs this handler makes: fetching workflows and enumerating
        /// storage content.
        /// </summary>
        private IEventBusService _eventBusService;
        private readonly IEventBusTenantProvider _eventBusTenantProvider;
        /// <summary>
        /// This is the key for the storage ID in the message parameters of the user, group and
        /// access errors.
        /// </summary>
        private const string StorageIdParameter = "storageId";


        public ValidateStorageAsWorkflowsDestinationCommandHandler(IEventBusService eventBusService, IEventBusTenantProvider eventBusTenantProvider)
        {
            _eventBusService = eventBusService;
            _eventBusTenantProvider = eventBusTenantProvider;
        }

        public async Task<ValidateStorageAsWorkflowsDestinationResponse> Handle(ValidateStorageAsWorkflowsDestinationCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A storage of any other vendor succeeds at once, with no event bus call.
            if (request.Storage.StorageType.VendorType is not (StorageVendorType.OneDrive or StorageVendorType.Box or StorageVendorType.SharePoint or StorageVendorType.SharepointOnPrem))
            {
                return CreateSuccessfulResponse();
            }

            // An empty MultipleWorkflowsFilter is sent together with the tenant ID taken from the
            // provider.
            var workflowsResponse = await _eventBusService.PublishGetWorkflows(new GetMultipleWorkflowsEvent
            {
                MultipleWorkflowsFilter = new MultipleWorkflowsFilter(),
                TenantId = _eventBusTenantProvider.TenantId
            }, cancellationToken);

            // A failed RPC or a null workflow list aborts with the RPC's own key and message. An
            // empty list falls through to success.
            if (workflowsResponse.Result != RpcResponse.ResultType.Success || workflowsResponse.Workflows == null)
            {
                return CreateErrorResponse(workflowsResponse);
            }

            // Computed once and reused for every workflow. For SharePoint on-prem the compared
            // value is the document library, and blank source JSON yields an empty string.
            var storageUserId = GetUserId(request.Storage.Source, request.Storage.StorageType.VendorType);
            // Only OneDrive and SharePoint produce a group; every other vendor gets an empty
            // string here.
            var storageGroupId = GetStorageGroup(request.Storage.Source, request.Storage.StorageType.VendorType);

            // Workflows are checked in order, and the first failing one ends the method, so at
            // most one error is reported.
            foreach (var workflow in workflowsResponse.Workflows)
            {
                var validationResponse = await ValidateWorkflow(workflow, request.Storage, request.Credentials, storageUserId, storageGroupId, cancellationToken);
                if (!validationResponse.isSuccess)
                {
                    // The response is non-null here, because every false result returned by
                    // ValidateWorkflow carries an error response.
                    return validationResponse.response!;
                }
            }

            return CreateSuccessfulResponse();
        }

        /// <summary>
        /// Returns (true, null) when each copy or move remediation of the workflow either targets
        /// another storage or agrees with this storage's user, group and content access. Otherwise
        /// it returns (false, error) for the first mismatch found.
        /// </summary>
        private async Task<(bool isSuccess, ValidateStorageAsWorkflowsDestinationResponse? response)> ValidateWorkflow(WorkflowDto workflow, NewStorage storage, string credentials, string storageUserId, string storageGroupId, CancellationToken cancellationToken)
        {
            // Remediations with any other handling type are skipped without their configuration
            // being parsed.
            foreach (var remediation in workflow.Remediations.Where(x => x.HandlingType == RemediationHandlingType.Copy ||
                                                                             x.HandlingType == RemediationHandlingType.Move))
            {
                // A copy or move remediation whose configuration is unparsable fails the whole
                // check, even when it targets another storage.
                var configuration = JsonParser<MoveCopyRemediationConfigDto>.Deserialize(remediation.Configuration);

                if (configuration == null)
                {
                    var invalidConfigurationResponse = CreateErrorResponse("REST_API_MSG_INVALID_REMEDIATION_CONFIGURATION", "Remediation configuration in invalid.", remediation.WorkflowId, remediation.Id);
                    return (false, invalidConfigurationResponse);
                }

                // Remediations are matched to this storage by destination storage ID. Those aimed
                // at other storages pass with no further check.
                if (configuration?.DestinationStorageInformation.Id == storage.Id)
                {

                    // A true result means the IDs differ, ignoring case. Example: storage user
                    // "ABC" and workflow user "abc" pass, while "abc" and "abd" produce this
                    // error.
                    if (ValidateStorageUserId(storageUserId, configuration!.UserId))
                    {
                        var errorResponse = CreateErrorResponse("REST_API_MSG_INVALID_DESTINATION_STORAGE_USER", "Storage update failed: One or more workflows use this storage as destination with a different user or document library configured. Please review the workflow settings.", remediation.WorkflowId, remediation.Id);
                        errorResponse.ResponseMessageParams.Add(StorageIdParameter, configuration!.DestinationStorageInformation.Id);
                        errorResponse.ResponseMessageParams.Add("userIdFromStorage", storageUserId);
                        errorResponse.ResponseMessageParams.Add("userIdFromWorkflow", configuration!.UserId);
                        return (false, errorResponse);
                    }

                    // The workflow's group comes from the destination storage info saved in the
                    // remediation, not from the incoming storage. A changed site or group in the
                    // new source therefore shows up as a difference here.
                    var storeResponse = GetStorageGroup(configuration!.DestinationStorageInformation.Source,
                        configuration!.DestinationStorageInformation.StorageType.VendorType);


                    // The group check is case-sensitive, unlike the user check. Empty values on
                    // both sides, as with Box or on-prem destinations, count as equal and pass.
                    if (ValidateStorageGroupId(storageGroupId, storeResponse))
                    {
                        var errorResponse = CreateErrorResponse("REST_API_MSG_INVALID_DESTINATION_STORAGE_GROUP", "Storage update failed: One or more workflows use this storage as destination with a different site or group configured. Please review the workflow settings.", remediation.WorkflowId, remediation.Id);
                        errorResponse.ResponseMessageParams.Add(StorageIdParameter, configuration!.DestinationStorageInformation.Id);
                        errorResponse.ResponseMessageParams.Add("groupIdFromStorage", storageGroupId);
                        errorResponse.ResponseMessageParams.Add("groupIdFromWorkflow", storeResponse!);
                        return (false, errorResponse);
                    }

                    // The content filter selects by the workflow's configured user ID.
                    var content = JsonParser<StorageFilter>.SerializeToElement(new StorageFilter(configuration!.UserId, FilterType.ById));

                    // The storage's numeric protocol value is cast to the ProtocolType enum that
                    // the event expects.
                    var protocolType = (ProtocolType)storage.StorageType.ProtocolType;

                    // The enumeration uses the incoming storage and the supplied credentials, so
                    // the access check runs against the storage being validated.
                    var enumerateStorageContentRpcResponse = await _eventBusService.PublishEnumerateStorageContentRpcEvent(
                        CreateEnumerateStorageContentEvent(credentials, protocolType, storage, content), cancellationToken);

                    // A failed enumeration aborts with the RPC's key and message, and it has no
                    // workflow or remediation IDs attached.
                    if (enumerateStorageContentRpcResponse.Result != RpcResponse.ResultType.Success)
                    {
                        return (false, CreateErrorResponse(enumerateStorageContentRpcResponse));
                    }

                    // A true result means the enumeration returned nothing (a null or empty
                    // collection), which is reported as the user lacking access.
                    if (ValidateStorageContentCollection(enumerateStorageContentRpcResponse))
                    {
                        var destinationStorageAccessErrorResponse = CreateErrorResponse("REST_API_MSG_INVALID_DESTINATION_STORAGE_ACCESS", "Storage update failed: One or more workflows use this storage as destination without valid user access. Please review the workflow settings.", remediation.WorkflowId, remediation.Id);
                        destinationStorageAccessErrorResponse.ResponseMessageParams.Add(StorageIdParameter, configuration!.DestinationStorageInformation.Id);
                        destinationStorageAccessErrorResponse.ResponseMessageParams.Add("userId", configuration!.UserId);
                        return (false, destinationStorageAccessErrorResponse);
                    }
                }
            }

            return (true, null);
        }

        /// <summary>
        /// Returns true when the user IDs differ, ignoring case; callers treat true as an error.
        /// </summary>
        private static bool ValidateStorageUserId(string storageUserId, string userId) =>
            !string.Equals(storageUserId, userId, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Returns true when the group IDs differ under an exact ordinal comparison.
        /// </summary>
        private static bool ValidateStorageGroupId(string storageGroupId, string workflowGroupId) =>
            !string.Equals(storageGroupId, workflowGroupId, StringComparison.Ordinal);

        /// <summary>
        /// Returns true when no content came back, whether the collection is null or empty.
        /// </summary>
        private static bool ValidateStorageContentCollection(EnumerateStorageContentRpcResponse enumerateStorageContentRpcResponse) =>
            enumerateStorageContentRpcResponse.ContentCollection == null || !enumerateStorageContentRpcResponse.ContentCollection.Any();

        /// <summary>
        /// The credentials go into the account message, and the storage is serialized to JSON, with
        /// an empty string if serialization yields null. The tenant ID comes from the provider.
        /// </summary>
        private EnumerateStorageContentEvent CreateEnumerateStorageContentEvent(string decryptedCredentials, ProtocolType protocolType, NewStorage storage, JsonElement content) => new()
        {
            AccountMessage = new AccountMessage
            {
                Credentials = decryptedCredentials
            },
            ProtocolType = protocolType,
            Storage = JsonParser<NewStorage>.Serialize(storage) ?? string.Empty,
            Content = content,
            TenantId = _eventBusTenantProvider.TenantId
        };

        /// <summary>
        /// Builds an error with a translation key, a default message, and the IDs of the offending
        /// workflow and remediation. Callers add further entries to the returned dictionary.
        /// </summary>
        private static ValidateStorageAsWorkflowsDestinationResponse CreateErrorResponse(string key, string message, string workflowId, string remediationId) => new()
        {
            Result = HandlerResponse.ResultType.OperationFailed,
            ResponseKey = key,
            ResponseMessage = message,
            ResponseMessageParams = new Dictionary<string, string>
            {
                { "workflowId", workflowId },
                { "remediationId", remediationId }
            }
        };

        /// <summary>
        /// Copies the key and message from a failed RPC; no message parameters are set.
        /// </summary>
        private static ValidateStorageAsWorkflowsDestinationResponse CreateErrorResponse(RpcResponse response) => new ValidateStorageAsWorkflowsDestinationResponse
        {
            Result = HandlerResponse.ResultType.OperationFailed,
            ResponseKey = response.ResponseKey,
            ResponseMessage = response.ResponseMessage
        };

        private static ValidateStorageAsWorkflowsDestinationResponse CreateSuccessfulResponse() => new ValidateStorageAsWorkflowsDestinationResponse
        {
            Result = HandlerResponse.ResultType.Success
        };

        /// <summary>
        /// Picks the identity to compare for each vendor: the SharePoint member ID, the OneDrive
        /// user ID, the Box user ID, or the on-prem document library. Blank JSON, a null parse
        /// result or any other vendor yields an empty string.
        /// </summary>
        private static string GetUserId(string? json, StorageVendorType vendorType)
        {


            return string.IsNullOrWhiteSpace(json) ? string.Empty :

                vendorType switch
                {
                    StorageVendorType.SharePoint => JsonParser<GraphSource>.Deserialize(json)?.Member.Id ?? string.Empty,
                    StorageVendorType.OneDrive => JsonParser<GraphSource>.Deserialize(json)?.UserInfo?.UserId ?? string.Empty,
                    StorageVendorType.Box => JsonParser<BoxSource>.Deserialize(json)?.UserId ?? string.Empty,
                    StorageVendorType.SharepointOnPrem => JsonParser<SharepointOnPremSource>.Deserialize(json)?.DocumentLibrary ?? string.Empty,
                    _ => string.Empty
                };
        }

        /// <summary>
        /// Returns the Group of the Graph source for OneDrive and SharePoint. Blank JSON, a null
        /// parse result or any other vendor gives an empty string.
        /// </summary>
        private static string GetStorageGroup(string? json, StorageVendorType vendorType)
        {
            // This flag is true only when the JSON is non-blank and the vendor is OneDrive or
            // SharePoint.
            var isAboveSupportedVersion = !string.IsNullOrWhiteSpace(json) &&
                               (vendorType == StorageVendorType.OneDrive || vendorType == StorageVendorType.SharePoint);
            if (!isAboveSupportedVersion)
            {
                return string.Empty;
            }

            return JsonParser<GraphSource>.Deserialize(json)?.Group ?? string.Empty;
        }

    }

}
