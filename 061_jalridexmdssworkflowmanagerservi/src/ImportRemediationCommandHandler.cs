/*
 * Imports one remediation into a workflow. Handle first looks the workflow up through the cached
 * workflow provider. For move or copy remediations it rewrites the configuration through
 * RemediationConfigHelper, then validates it and asks a RemediationValidatorRequest through the
 * mediator. After that it stores the remediation and, for user remediations, may add
 * ManualDownload and DataTransfer companions. Finally it logs the addition and invalidates the
 * workflow's cache entry. Every check returns a Failed response instead of throwing, and the
 * request's ImportRemediationDto.Configuration is overwritten in place along the way.
 */
using jalridex.mdcs.common;
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace jalridex.mdss.workflowmanager.service
{
    class ImportRemediationCommandHandler(IRemediationsRepository remediationsRepository, IRemediationLogService remediationLogService,
        ICachedProviderFactory cachedProviderFactory, IMediator mediator, IManagedAesFactory managedAesFactory) :
        IRequestHandler<ImportRemediationCommandRequest, ImportRemediationCommandResponse>
    {
        #region Declarations

        /// <summary>
        /// Created once per handler from the factory; used to read the workflow at the start and to
        /// invalidate its entry at the end.
        /// </summary>
        private readonly IExtendedCachedProvider<WorkflowCacheDto, Workflow> _workflowCachedProvider = cachedProviderFactory.CreateWorkflowCachedProvider();
        private readonly IRemediationLogService _remediationLogService = remediationLogService ?? throw new ArgumentNullException(nameof(remediationLogService));
        #endregion

        #region Methods

        public async Task<ImportRemediationCommandResponse> Handle(ImportRemediationCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var workflowCacheDto = await _workflowCachedProvider.GetById(request.ImportRemediationDto.WorkflowId, cancellationToken);

            // A workflow id that cannot be found yields the invalid configuration response, not a
            // not-found message.
            if (workflowCacheDto == null)
            {
                return InvalidConfigResponse();
            }

            // Handle MoveCopy remediations
            if (request.ImportRemediationDto.HandlingType.IsTypeMoveOrCopy())
            {
                // On success the rewritten configuration replaces the imported one before
                // validation, so ValidateRemediation checks the parsed form.
                var (success, errorResponse, configJson) = await HandleMoveCopyConfigUpdate(request, cancellationToken);

                if (!success)
                {
                    return errorResponse!;
                }

                request.ImportRemediationDto.Configuration = configJson!;
            }

            // Validation can also replace Configuration with the value returned by the helper,
            // which is what the new Remediation stores.
            var (isValid, validationResponse) = await ValidateRemediation(request, cancellationToken);

            if (!isValid)
            {
                return validationResponse!;
            }

            // A caller-supplied Id is kept; otherwise a time-ordered version 7 GUID is generated.
            var remediation = new Remediation
            {
                Id = request.ImportRemediationDto.Id ?? Guid.CreateVersion7().ToString(),
                Configuration = request.ImportRemediationDto.Configuration,
                HandlingType = request.ImportRemediationDto.HandlingType,
                IsEnabled = request.ImportRemediationDto.IsEnabled,
                Type = request.ImportRemediationDto.Type,
                WorkflowId = request.ImportRemediationDto.WorkflowId,
            };

            // When the repository reports failure the handler stops here: no companions are added,
            // nothing is logged and the cache entry is left alone.
            if (!await AddRemediation(remediation, cancellationToken))
            {
                return FailedToAddRemediationResponse();
            }

            //If we are dealing with users then we need to add DataTransfer as a the processType
            //Currently we do not require an override as these are all users
            if (request.ImportRemediationDto.Type == RemediationType.User && request.Remediations.Any(t => t.Type is RemediationType.ManualDownload or RemediationType.DataTransfer) == false)
            {

                // Companions are added only when the request's Remediations contain neither a
                // ManualDownload nor a DataTransfer entry, and only after the main remediation was
                // stored.
                await remediationsRepository.Add(CreateRemediation(request, RemediationType.ManualDownload), cancellationToken);
                await remediationsRepository.Add(CreateRemediation(request, RemediationType.DataTransfer), cancellationToken);
            }

            // Only the main remediation is logged; the companions added above get no log entry.
            await _remediationLogService.LogAction(remediation.ConvertToDto(), workflowCacheDto.ConvertToLogDto(),
                request.UserInfo, RemediationLog.RemediationLogAction.Add, AuditLogLevel.Info, cancellationToken);
            
            // Invalidation comes after all writes, so the cached workflow is dropped once its
            // remediations have changed.
            await _workflowCachedProvider.InvalidateEntry(request.ImportRemediationDto.WorkflowId, cancellationToken);

            return new ImportRemediationCommandResponse()
            {
                Result = ImportRemediationCommandResponse.ResultType.Ok,
            };
        }

        async Task<bool> AddRemediation(Remediation newRemediation, CancellationToken cancellationToken)
        {
            return await remediationsRepository.Add(newRemediation, cancellationToken);
        }

        static ImportRemediationCommandResponse FailedToAddRemediationResponse()
        {
            return new ImportRemediationCommandResponse()
            {
                Result = ImportRemediationCommandResponse.ResultType.Failed,
                ResponseKey = "REST_API_MSG_FAILED_TO_ADD_REMEDIATION",
                ResponseMessage = "Failed to add remediation",
            };
        }

        /// <summary>
        /// Builds a companion with a default KeepRemediationConfigDto configuration and a fresh
        /// version 7 GUID. PassThrough or Block handling becomes Quarantine, so a User import with
        /// Block yields Quarantine companions; any other handling type is copied unchanged.
        /// </summary>
        static Remediation CreateRemediation(ImportRemediationCommandRequest request, RemediationType type)
        {
            return new Remediation
            {
                Configuration = JsonParser<KeepRemediationConfigDto>.Serialize(new KeepRemediationConfigDto(), null)!,
                HandlingType = request.ImportRemediationDto.HandlingType is RemediationHandlingType.PassThrough or RemediationHandlingType.Block
                    ? RemediationHandlingType.Quarantine
                    : request.ImportRemediationDto.HandlingType,
                Id = Guid.CreateVersion7().ToString(),
                IsEnabled = request.ImportRemediationDto.IsEnabled,
                Type = type,
                WorkflowId = request.ImportRemediationDto.WorkflowId,
            };
        }

        /// <summary>
        /// Runs two checks in order: the helper's configuration check, then the mediator validator.
        /// It returns (true, null) only when both pass, and the request's Configuration is updated
        /// in between.
        /// </summary>
        async Task<(bool isValid, ImportRemediationCommandResponse? errorResponse)> ValidateRemediation(
            ImportRemediationCommandRequest request,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var (isValidConfig, newConfiguration) = RemediationConfigHelper.ValidateConfiguration(
                request.ImportRemediationDto.Type,
                request.ImportRemediationDto.HandlingType,
                request.ImportRemediationDto.Configuration);

            if (!isValidConfig)
            {
                return (false, InvalidConfigResponse());
            }

            // The request DTO is mutated so that Handle builds the remediation from the helper's
            // returned configuration.
            request.ImportRemediationDto.Configuration = newConfiguration;

            // The validator is given the workflow id, enabled flag and type, not the
            // configuration.
            var validateResponse = await mediator.Send(new RemediationValidatorRequest
            {
                WorkflowId = request.ImportRemediationDto.WorkflowId,
                IsEnabled = request.ImportRemediationDto.IsEnabled,
                Type = request.ImportRemediationDto.Type,
            }, cancellationToken);

            if (validateResponse.Result != RemediationValidatorResponse.ResultType.Ok)
            {
                // The validator's result, key, message and parameters are copied across, so the
                // caller sees the validator's own failure details.
                return (false, new ImportRemediationCommandResponse
                {
                    Result = validateResponse.Result,
                    ResponseKey = validateResponse.ResponseKey,
                    ResponseMessage = validateResponse.ResponseMessage,
                    ResponseMessageParams = validateResponse.ResponseMessageParams,
                });
            }

            return (true, null);
        }

        /// <summary>
        /// Runs synchronously and wraps its result in a completed task. It deserializes the
        /// configuration as MoveCopyRemediationConfigDto and passes the destination storage, folder
        /// flag, user id and account information, with the AES factory, to ParseConfiguration. The
        /// string that helper returns becomes the new configuration.
        /// </summary>
        Task<(bool success, ImportRemediationCommandResponse? errorResponse, string? configJson)> HandleMoveCopyConfigUpdate(
            ImportRemediationCommandRequest request,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var config = jalridex.mdcs.common.JsonParser<MoveCopyRemediationConfigDto>.Deserialize(request.ImportRemediationDto.Configuration);
            // JSON that does not deserialize ends the import with the invalid configuration
            // response.
            if (config is null)
            {
                return Task.FromResult<(bool, ImportRemediationCommandResponse?, string?)>(
                    (false, InvalidConfigResponse(), null));
            }

            var updatedConfig = RemediationConfigHelper.ParseConfiguration(
                config.DestinationStorageInformation,
                config.KeepFolderStructure,
                config.UserId,
                config.DestinationAccountInformation,
                managedAesFactory);

            // A null result from the helper fails the same way as unparsable JSON.
            if (updatedConfig is null)
            {
                return Task.FromResult<(bool, ImportRemediationCommandResponse?, string?)>(
                    (false, InvalidConfigResponse(), null));
            }

            return Task.FromResult<(bool, ImportRemediationCommandResponse?, string?)>(
                (true, null, updatedConfig));
        }

        /// <summary>
        /// Shared by the missing-workflow, move/copy parsing and configuration validation failures,
        /// so all of them report the same key.
        /// </summary>
        static ImportRemediationCommandResponse InvalidConfigResponse()
        {
            return new ImportRemediationCommandResponse()
            {
                Result = ImportRemediationCommandResponse.ResultType.Failed,
                ResponseKey = "REST_API_MSG_INVALID_REMEDIATION_CONFIGURATION",
                ResponseMessage = "Remediation configuration is invalid",
            };
        }
        #endregion
    }
}
