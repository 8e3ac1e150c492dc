/*
 * Handles a request to change one remediation. It loads the stored remediation and asks a separate
 * validation request for a sanitized update DTO. It then loads the owning workflow through a cache
 * and refuses the change while a scan of that workflow is in progress. When the DTO carries a
 * change, it first removes or resets related remediations of the same workflow (copy/move peers,
 * sanitized-type remediations, and the groups affected by replacing the original file). It then
 * writes the update, logs it and invalidates the cached workflow.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal sealed partial class UpdateRemediationCommandHandler : IRequestHandler<UpdateRemediationCommandRequest, UpdateRemediationCommandResponse>
{
    private IRemediationsRepository _remediationsRepository;
    private IMediator _mediator;
    /// <summary>
    /// Built once per handler from the factory; used both to read the workflow and to invalidate
    /// its cache entry after a successful update.
    /// </summary>
    private readonly IExtendedCachedProvider<WorkflowCacheDto, Workflow> _workflowCachedProvider;
    private readonly IRemediationLogService _remediationLogService;

    public UpdateRemediationCommandHandler(ICachedProviderFactory cachedProviderFactory, IRemediationsRepository remediationsRepository, IMediator mediator, IRemediationLogService remediationLogService)
    {
        _remediationsRepository = remediationsRepository;
        _mediator = mediator;
        _workflowCachedProvider = cachedProviderFactory.CreateWorkflowCachedProvider();
        _remediationLogService = remediationLogService ?? throw new ArgumentNullException(nameof(remediationLogService));
    }

    public async Task<UpdateRemediationCommandResponse> Handle(UpdateRemediationCommandRequest request, CancellationToken cancellationToken)
    {
        // Checked before the first repository read, so a request that is already cancelled does no
        // work.
        cancellationToken.ThrowIfCancellationRequested();

        var remediation = await _remediationsRepository.GetById(request.Id, cancellationToken);
        // If Remediation does not exist
        if (remediation == null)
        {
            return new UpdateRemediationCommandResponse { Result = HandlerResponse.ResultType.NotFound, ResponseKey = "REST_API_MSG_UNABLE_TO_GET_REMEDIATION_NOT_FOUND", ResponseMessage = "We were unable to retrieve the Remediation. It could not be found." };
        }

        // Validating
        var validationResponse = await _mediator.Send(new ValidateUpdateRemediationCommandRequest { Id = request.Id, UpdateRemediationDto = request.UpdateRemediationDto }, cancellationToken);
        // A non-Ok result and an Ok result without a sanitized DTO both stop here, and the latter
        // passes on whatever key and message the validator set.
        if (validationResponse.Result != HandlerResponse.ResultType.Ok || validationResponse.SanitizedUpdateRemediationDto == null)
        {
            return new UpdateRemediationCommandResponse
            {
                Result = validationResponse.Result,
                ResponseKey = validationResponse.ResponseKey,
                ResponseMessage = validationResponse.ResponseMessage,
                ResponseMessageParams = validationResponse.ResponseMessageParams
            };
        }

        // From here on only the sanitized DTO is used; request.UpdateRemediationDto is not read
        // again.
        var sanitizedDto = validationResponse.SanitizedUpdateRemediationDto;

        // Get Workflow of Remediation
        var workflow = await _workflowCachedProvider.GetById(remediation.WorkflowId, cancellationToken);
        if (workflow == null)
        {
            return new UpdateRemediationCommandResponse { Result = HandlerResponse.ResultType.NotFound, ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_CONFIGURATION_NOT_FOUND", ResponseMessage = "We were unable to retrieve the workflow. It could not be found." };
        }

        // Validate scan in progress using workflow mediator
        var scanInProgressResult = await _mediator.Send(new WorkflowScanInProgressValidatorRequest { WorkflowId = workflow.Id }, cancellationToken);
        // This runs after validation, so an invalid update reports its validation errors even
        // while a scan is running.
        if (scanInProgressResult.Result != HandlerResponse.ResultType.Ok)
        {
            return new UpdateRemediationCommandResponse
            {
                Result = scanInProgressResult.Result,
                ResponseMessage = scanInProgressResult.ResponseMessage,
                ResponseKey = scanInProgressResult.ResponseKey,
                ResponseMessageParams = scanInProgressResult.ResponseMessageParams
            };
        }

        // Update Remediation
        var updateDefinitions = GetUpdateDefinitions(sanitizedDto);
        // An update that changes nothing returns Ok before any of the cleanup below, so no peer
        // deletion, CDR cleanup, log entry or cache invalidation happens.
        if (!updateDefinitions.HasUpdate)
        {
            return new UpdateRemediationCommandResponse { Result = HandlerResponse.ResultType.Ok };
        }
        // Delete peer copy/move remediations with the same Type but a different HandlingType
        await DeletePeerCopyMoveRemediationsIfNeeded(remediation, sanitizedDto, cancellationToken);

        // Clean CDR dependencies if file is no longer being sanitized
        await CleanCdrDependenciesIfNeeded(remediation, sanitizedDto, cancellationToken);

        // Reset Remediations and Delete Sanitized file with dependencies for Replace Original File
        await ResetRemediationsForReplaceOriginalFile(remediation, sanitizedDto, cancellationToken);

        // The remediation's own row is written only after the three cleanup steps. Each of those
        // steps re-reads the workflow's remediations, so later steps see the deletions made by
        // earlier ones.
        var result = await _remediationsRepository.Update(request.Id, updateDefinitions.Definitions, cancellationToken);
        if (!result)
        {
            return new UpdateRemediationCommandResponse { Result = HandlerResponse.ResultType.NotFound, ResponseKey = "REST_API_MSG_FAILED_TO_UPDATE_REMEDIATION", ResponseMessage = "Failed to update remediation" };
        }

        // Builds the logged state from the remediation loaded at the start plus the sanitized
        // changes.
        var updatedRemediation = sanitizedDto.Convert(remediation);

        await _remediationLogService.LogAction(updatedRemediation.ConvertToDto(), workflow.ConvertToLogDto(), request.UserInfo, RemediationLog.RemediationLogAction.Update, AuditLogLevel.Info, cancellationToken);

        // Invalidate workflow cache - next GET will refresh from DB
        await _workflowCachedProvider.InvalidateEntry(remediation.WorkflowId, cancellationToken);

        return new UpdateRemediationCommandResponse { Result = HandlerResponse.ResultType.Ok };
    }

    /// <summary>
    /// When a DeepCDR remediation has ReplaceOriginalObject enabled, deletes the
    /// DeleteOriginalFile remediation and resets every remediation whose type
    /// can have multiple remediations
    /// </summary>
    private async Task ResetRemediationsForReplaceOriginalFile(Remediation remediation, UpdateRemediationDto sanitizedDto, CancellationToken cancellationToken)
    {
        // The effective type is the new type when one is sent, else the stored type. Example:
        // stored Tagging updated with Type DeepCdr and a configuration passes, while stored
        // DeepCdr with no new Configuration returns here whatever its stored configuration holds.
        if ((sanitizedDto.Type ?? remediation.Type) != RemediationType.DeepCdr || sanitizedDto.Configuration == null)
        {
            return;
        }

        // Configuration is non-null here, since the check above returns early without it.
        // Unparsable JSON counts as not replacing.
        var replaceOriginal = JsonParser<DeepCdrRemediationConfigDto>.Deserialize(sanitizedDto.Configuration!)?.ReplaceOriginalObject;
        // A missing flag (null) and false both leave the workflow's other remediations untouched.
        if (replaceOriginal != true)
        {
            return;
        }

        var allRemediations = await _remediationsRepository.GetByWorkflowId(remediation.WorkflowId, cancellationToken);
        // Only the first DeleteOriginalFile remediation found is removed.
        var deleteOriginalFile = allRemediations.FirstOrDefault(r => r.Type == RemediationType.DeleteOriginalFile);
        if (deleteOriginalFile != null)
        {
            await _remediationsRepository.Delete(deleteOriginalFile.Id, cancellationToken);
        }

        // Grouping works on the snapshot read before the delete above; each type whose
        // remediations can be multiple is reset as a whole group.
        var remediationGroups = allRemediations
            .Where(r => r.Type.CanHaveMultipleRemediations())
            .GroupBy(r => r.Type);

        foreach (var group in remediationGroups)
        {
            await RemediationConfigHelper.ResetRemediationTypeGroup(group.ToList(), _remediationsRepository, cancellationToken);
        }
    }

    private async Task DeletePeerCopyMoveRemediationsIfNeeded(Remediation remediation, UpdateRemediationDto sanitizedDto, CancellationToken cancellationToken)
    {
        // Updates to Move, Copy or any other handling type leave peers in place.
        if (sanitizedDto.HandlingType != RemediationHandlingType.Delete &&
            sanitizedDto.HandlingType != RemediationHandlingType.Keep)
        {
            return;
        }

        var siblingRemediations = await _remediationsRepository.GetByWorkflowId(remediation.WorkflowId, cancellationToken);

        // Find all other remediations of the same RemediationType that move or copy
        var peerRemediations = siblingRemediations
                                .Where(r => r.Id != remediation.Id
                                    && r.Type == remediation.Type
                                    && (r.HandlingType == RemediationHandlingType.Move
                                        || r.HandlingType == RemediationHandlingType.Copy));

        foreach (var peer in peerRemediations)
        {
            await _remediationsRepository.Delete(peer.Id, cancellationToken);
        }
    }

    private async Task CleanCdrDependenciesIfNeeded(Remediation remediation, UpdateRemediationDto sanitizedDto, CancellationToken cancellationToken)
    {
        // Example: a stored DeepCdr remediation set to IsEnabled false, or one given the new Type
        // Tagging, triggers cleanup; a stored DeepCdr that stays enabled with no new Type does
        // not.
        var stopSanitizing = IsDeepCdrRemediationDisabled(remediation, sanitizedDto) ||
                           IsRemediationTypeChangedFromDeepCdr(remediation, sanitizedDto);

        if (!stopSanitizing)
        {
            return;
        }

        await CleanCdrDependencies(remediation, cancellationToken);
    }

    private async Task CleanCdrDependencies(Remediation remediation, CancellationToken cancellationToken)
    {
        // Deletes every remediation in the workflow whose type reports IsSanitizedTyped, whatever
        // its enabled state.
        var sanitizedTypedRemediations = (await _remediationsRepository.GetByWorkflowId(remediation.WorkflowId, cancellationToken))
            .Where(r => r.Type.IsSanitizedTyped());

        foreach (var sanitizedRemediation in sanitizedTypedRemediations)
        {
            await _remediationsRepository.Delete(sanitizedRemediation.Id, cancellationToken);
        }
    }

    /// <summary>
    /// Checks if DeepCDR remediation is being disabled
    /// </summary>
    private static bool IsDeepCdrRemediationDisabled(Remediation remediation, UpdateRemediationDto updateRemediationDto)
    {
        // Matches when either the stored or the new type is DeepCdr, so switching a Tagging
        // remediation to DeepCdr while disabling it also counts.
        bool isDeepCdrType = updateRemediationDto.Type == RemediationType.DeepCdr || remediation.Type == RemediationType.DeepCdr;

        return isDeepCdrType && updateRemediationDto.IsEnabled == false;
    }

    private static bool IsRemediationTypeChangedFromDeepCdr(Remediation remediation, UpdateRemediationDto updateRemediationDto)
    {
        bool isWasDeepCdrTyped = remediation.Type == RemediationType.DeepCdr;

        // A null new Type means the type is unchanged, so it never counts as leaving DeepCdr.
        return isWasDeepCdrTyped &&
               updateRemediationDto.Type != null &&
               updateRemediationDto.Type != RemediationType.DeepCdr;
    }
}
