/*
 * Adds one or more remediations to a workflow in response to a MediatR request. Handle first
 * checks that the workflow exists and passes the scan-in-progress validator. It then splits by
 * handling type: a move or copy request carries a JSON array of destinations, each turned into its
 * own configuration string and stored as a separate remediation, while every other handling type
 * becomes a single remediation. Every stored remediation goes through ParseRemediations, which
 * validates and sanitizes its configuration, checks for duplicates, writes it, adds DeepCDR
 * companions, audits the add and finally invalidates the cached workflow.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Dependencies come in through the primary constructor; the workflow cache provider is the one
/// dependency built here, from the factory, rather than injected directly.
/// </summary>
internal class AddRemediationCommandHandler(
    IRemediationsRepository remediationsRepository,
    IRemediationLogService remediationLogService,
    IReadCachedProvider<NewStorage> storageCachedProvider,
    IReadCachedProvider<AccountDto> accountCachedProvider,
    ICachedProviderFactory cachedProviderFactory,
    IMediator mediator,
    IManagedAesFactory managedAesFactory)
    : IRequestHandler<AddRemediationCommandRequest, AddRemediationCommandResponse>
{
    private IRemediationsRepository _remediationsRepository = remediationsRepository;
    private IReadCachedProvider<NewStorage> _storageCachedProvider = storageCachedProvider;
    private IReadCachedProvider<AccountDto> _accountCachedProvider = accountCachedProvider;
    /// <summary>
    /// Created once per handler instance; its entry for a workflow is invalidated after each
    /// successful add.
    /// </summary>
    private readonly IExtendedCachedProvider<WorkflowCacheDto, Workflow> _workflowCachedProvider = cachedProviderFactory.CreateWorkflowCachedProvider();
    /// <summary>
    /// Construction fails with ArgumentNullException when no log service is supplied; the other
    /// dependencies have no such check.
    /// </summary>
    private readonly IRemediationLogService _remediationLogService = remediationLogService ?? throw new ArgumentNullException(nameof(remediationLogService));
    private IMediator _mediator = mediator;
    private IManagedAesFactory _managedAesFactory = managedAesFactory;

    /// <summary>
    /// Upper bound on move/copy remediations of one Type within a workflow, counting both stored
    /// ones and the destinations in the current request.
    /// </summary>
    private const int MaxCopyMoveRemediations = 5;

    public async Task<AddRemediationCommandResponse> Handle(
        AddRemediationCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var (isValid, workflow, errorResponse) = await GetAndValidateWorkflow(request.AddRemediationDto.WorkflowId, cancellationToken);
        if (!isValid)
        {
            return errorResponse!;
        }

        // Move and copy requests fan out, so one request can yield several remediations, one per
        // destination.
        if (request.AddRemediationDto.HandlingType.IsTypeMoveOrCopy())
        {
            var (updateResult, responseError, configurations) = await HandleMoveCopyConfigUpdate(request, cancellationToken);
            if (!updateResult)
            {
                return responseError!;
            }

            // Only stored move/copy remediations with the same Type count against the limit. For
            // example, 3 stored plus 3 destinations in the request gives 6, above 5, so nothing is
            // added; 2 stored plus 3 gives exactly 5 and is allowed.
            var existingRemediations = await _remediationsRepository.GetByWorkflowId(request.AddRemediationDto.WorkflowId, cancellationToken);
            var existingCopyMoveCount = existingRemediations.Count(r => r.HandlingType.IsTypeMoveOrCopy() && r.Type == request.AddRemediationDto.Type);

            var newCopyMoveCount = configurations!.Count;
            if (existingCopyMoveCount + newCopyMoveCount > MaxCopyMoveRemediations)
            {
                return new AddRemediationCommandResponse
                {
                    Result = HandlerResponse.ResultType.INVALID,
                    ResponseKey = "REST_API_MSG_TOO_MANY_COPY_MOVE_REMEDIATIONS",
                    ResponseMessage = $"A workflow can have at most {MaxCopyMoveRemediations} copy/move remediations.",
                };
            }

            // Each destination is added in turn with no Id, so ParseRemediations gives each a
            // fresh version 7 GUID. The first failure is returned at once, and remediations
            // already added for earlier destinations stay stored.
            foreach (var config in configurations)
            {
                var innerResponse = await ParseRemediations(new AddRemediationDto
                {
                    WorkflowId = request.AddRemediationDto.WorkflowId,
                    IsEnabled = request.AddRemediationDto.IsEnabled,
                    Type = request.AddRemediationDto.Type,
                    HandlingType = request.AddRemediationDto.HandlingType,
                    Configuration = config,
                }, workflow!, request.UserInfo, cancellationToken);
                if (innerResponse.Result != HandlerResponse.ResultType.SUCCESS)
                {
                    return innerResponse;
                }
            }

            return new AddRemediationCommandResponse { Result = HandlerResponse.ResultType.SUCCESS };
        }

        // Any other handling type stores exactly one remediation, with its Id chosen here.
        return await ParseRemediations(new AddRemediationDto
        {
            Id = Guid.CreateVersion7().ToString(),
            WorkflowId = request.AddRemediationDto.WorkflowId,
            IsEnabled = request.AddRemediationDto.IsEnabled,
            Type = request.AddRemediationDto.Type,
            HandlingType = request.AddRemediationDto.HandlingType,
            Configuration = request.AddRemediationDto.Configuration,
        }, workflow!, request.UserInfo, cancellationToken);
    }

    /// <summary>
    /// Shared path for every single remediation. It runs validation, which also replaces the
    /// configuration with its sanitized form, then the duplicate check, the write, the DeepCDR
    /// companions, the audit log and cache invalidation. It returns the first failure it meets, or
    /// SUCCESS.
    /// </summary>
    private async Task<AddRemediationCommandResponse> ParseRemediations(AddRemediationDto request, WorkflowCacheDto workflow, UserInfo userInfo, CancellationToken cancellationToken)
    {
        var (isValid, responseError) = await ValidateRemediation(request, cancellationToken);
        if (!isValid)
        {
            return responseError!;
        }

        var existing = await _remediationsRepository.GetByWorkflowId(request.WorkflowId, cancellationToken);
        // Duplicates are rejected only for handling types other than Move and Copy, where any
        // stored remediation of the same Type blocks the add. Move/copy entries of one Type may
        // coexist and are bounded in Handle instead.
        if (request.HandlingType != RemediationHandlingType.Move && request.HandlingType != RemediationHandlingType.Copy)
        {
            var duplicate = existing.Any(o => o.Type == request.Type);
            if (duplicate)
            {
                return new AddRemediationCommandResponse
                {
                    Result = HandlerResponse.ResultType.INVALID,
                    ResponseKey = "REST_API_MSG_ALREADY_EXISTS",
                    ResponseMessage = "Remediation already exists for this workflow.",
                };
            }
        }

        var newRemediation = new Remediation
        {
            Id = request.Id ?? Guid.CreateVersion7().ToString(),
            Configuration = request.Configuration,
            HandlingType = request.HandlingType,
            IsEnabled = request.IsEnabled,
            Type = request.Type,
            WorkflowId = request.WorkflowId,
        };

        // If the write fails, nothing else is done: no companions, no audit entry and no cache
        // invalidation.
        if (!await AddRemediation(newRemediation, cancellationToken))
        {
            return FailedToAddRemediationResponse();
        }

        await HandleDeepCdrRemediationAddition(request, cancellationToken);

        await _remediationLogService.LogAction(newRemediation.ConvertToDto(), workflow.ConvertToLogDto(), userInfo, RemediationLog.RemediationLogAction.Add, AuditLogLevel.Info, cancellationToken);
        // Invalidation comes last, after every write for this remediation, including companion
        // adds and deletions.
        await _workflowCachedProvider.InvalidateEntry(request.WorkflowId, cancellationToken);

        return new AddRemediationCommandResponse
        {
            Result = HandlerResponse.ResultType.SUCCESS,
        };
    }

    /// <summary>
    /// Runs after every successful add, whatever its type. For DeepCDR it also stores
    /// ExtractOriginalFile and ExtractedFiles remediations built by CreateRemediation. Then, for
    /// any type, it reads the configuration as a DeepCdrRemediationConfigDto and continues only
    /// when ReplaceOriginalObject is true.
    /// </summary>
    private async Task HandleDeepCdrRemediationAddition(AddRemediationDto request, CancellationToken cancellationToken)
    {
        if (request.Type == RemediationType.DeepCDR)
        {
            await _remediationsRepository.Add(CreateRemediation(request, RemediationType.ExtractOriginalFile), cancellationToken);
            await _remediationsRepository.Add(CreateRemediation(request, RemediationType.ExtractedFiles), cancellationToken);
        }

        var setting = JsonParser<DeepCdrRemediationConfigDto>.Deserialize(request.Configuration, null);
        // A null result and a false or missing flag both stop here.
        if (setting?.ReplaceOriginalObject != true)
        {
            return;
        }

        // The list is read before the delete below, so the KeepOriginalFile entry is still in it
        // when the groups are built.
        var allRemediations = await _remediationsRepository.GetByWorkflowId(request.WorkflowId, cancellationToken);
        var existing = allRemediations.FirstOrDefault(r => r.Type == RemediationType.KeepOriginalFile);
        if (existing is not null)
        {
            await _remediationsRepository.Delete(existing.Id, cancellationToken);
        }

        // Remediations whose Type counts as an original-file remediation are grouped by Type, and
        // each group is passed with the repository to
        // RemediationConfigHelper.ResetRemediationTypeGroup.
        var originalFileRemediations = allRemediations
            .Where(r => r.Type.IsOriginalFileRemediation())
            .GroupBy(r => r.Type);
        foreach (var grouping in originalFileRemediations)
        {
            var group = grouping.ToList();
            await RemediationConfigHelper.ResetRemediationTypeGroup(group, _remediationsRepository, cancellationToken);
        }
    }

    /// <summary>
    /// Returns the cached workflow when it exists and the scan-in-progress validator reports
    /// SUCCESS. Otherwise it returns an error response, copying the validator's result, key,
    /// message and parameters when the validator is what failed.
    /// </summary>
    private async Task<(bool isValid, WorkflowCacheDto? workflow, AddRemediationCommandResponse? errorResponse)> GetAndValidateWorkflow(string workflowId, CancellationToken cancellationToken)
    {
        var workflow = await _workflowCachedProvider.GetById(workflowId, cancellationToken);
        if (workflow is null)
        {
            return (false, null, new AddRemediationCommandResponse
            {
                Result = HandlerResponse.ResultType.INVALID,
                ResponseKey = "REST_API_MSG_FAILED_WORKFLOW_NOT_FOUND",
                ResponseMessage = "The workflow could not be found",
            });
        }

        var workflowValidator = await _mediator.Send(new WorkflowScanInProgressValidatorRequest { WorkflowId = workflow.Id }, cancellationToken);
        if (workflowValidator.Result != HandlerResponse.ResultType.SUCCESS)
        {
            return (false, null, new AddRemediationCommandResponse
            {
                Result = workflowValidator.Result,
                ResponseMessage = workflowValidator.ResponseMessage,
                ResponseKey = workflowValidator.ResponseKey,
                ResponseMessageParams = workflowValidator.ResponseMessageParams,
            });
        }

        return (true, workflow, null);
    }

    private async Task<bool> AddRemediation(Remediation newRemediation, CancellationToken cancellationToken)
    {
        return await _remediationsRepository.Add(newRemediation, cancellationToken);
    }

    private static AddRemediationCommandResponse FailedToAddRemediationResponse()
    {
        return new AddRemediationCommandResponse
        {
            Result = HandlerResponse.ResultType.INVALID,
            ResponseKey = "REST_API_MSG_FAILED_TO_ADD_REMEDIATION",
            ResponseMessage = "Failed to add remediation",
        };
    }

    /// <summary>
    /// Builds a companion remediation for a DeepCDR add, with an empty KeepRemediationConfigDto
    /// serialized as its configuration, a new id, and the parent's workflow and enabled flag.
    /// Unknown or None handling becomes Block, so a DeepCDR added with None gets Block companions;
    /// any other handling type is copied.
    /// </summary>
    private static Remediation CreateRemediation(AddRemediationDto request, RemediationType type)
    {
        return new Remediation
        {
            Configuration = JsonParser<KeepRemediationConfigDto>.Serialize(new KeepRemediationConfigDto(), null),
            HandlingType = request.HandlingType == RemediationHandlingType.Unknown || request.HandlingType == RemediationHandlingType.None ? RemediationHandlingType.Block : request.HandlingType,
            Id = Guid.CreateVersion7().ToString(),
            IsEnabled = request.IsEnabled,
            Type = type,
            WorkflowId = request.WorkflowId,
        };
    }

    /// <summary>
    /// Runs the static configuration check first, then sends RemediationValidatorRequest through
    /// MediatR with the workflow id, enabled flag and type.
    /// </summary>
    private async Task<(bool isValid, AddRemediationCommandResponse? errorResponse)> ValidateRemediation(AddRemediationDto request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var result = RemediationConfigHelper.ValidateConfiguration(request.Type, request.HandlingType, request.Configuration);

        if (!result.IsValid)
        {
            return (false, InvalidConfigResponse());
        }

        // Writes the sanitized configuration back onto the DTO, so the caller stores that version
        // rather than the submitted text.
        request.Configuration = result.SanitizedConfiguration!;

        var validationResponse = await _mediator.Send(new RemediationValidatorRequest { WorkflowId = request.WorkflowId, IsEnabled = request.IsEnabled, Type = request.Type }, cancellationToken);

        if (validationResponse.Result != HandlerResponse.ResultType.SUCCESS)
        {
            return (false, new AddRemediationCommandResponse
            {
                Result = validationResponse.Result,
                ResponseKey = validationResponse.ResponseKey,
                ResponseMessage = validationResponse.ResponseMessage,
                ResponseMessageParams = validationResponse.ResponseMessageParams,
            });
        }

        return (true, null);
    }

    /// <summary>
    /// Expects a JSON array of destinations. A null or empty array, or JSON of another shape, is
    /// invalid, and null entries are skipped.
    /// </summary>
    private async Task<(bool isValid, AddRemediationCommandResponse? errorResponse, List<string>? configurations)> HandleMoveCopyConfigUpdate(AddRemediationCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        List<MoveCopyRemediationConfigInternalDto>? setting;
        try
        {
            // Malformed JSON surfaces as Newtonsoft's JsonException and ends in the same
            // invalid-configuration response as an empty array.
            setting = JsonParser<List<MoveCopyRemediationConfigInternalDto>>.Deserialize(request.AddRemediationDto.Configuration, null);
        }
        catch (Newtonsoft.Json.JsonException)
        {
            setting = null;
        }

        if (setting is null || setting.Count == 0)
        {
            return (false, InvalidConfigResponse(), null);
        }

        var configurations = new List<string>();

        foreach (var destination in setting.Where(d => d is not null))
        {
            // Each destination must resolve, through the read caches, to a storage and then to
            // that storage's account; a miss on either rejects the whole request.
            var destinationStorage = await _storageCachedProvider.GetById(destination.DestinationStorageId, cancellationToken);
            if (destinationStorage is null)
            {
                return (false, InvalidConfigResponse(), null);
            }

            var account = await _accountCachedProvider.GetById(destinationStorage.AccountId, cancellationToken);
            if (account is null)
            {
                return (false, InvalidConfigResponse(), null);
            }

            // ParseConfiguration combines the storage, account, folder-structure flag, user id and
            // AES factory into the stored configuration string; a null result rejects the request.
            var parsed = RemediationConfigHelper.ParseConfiguration(destinationStorage, destination.KeepFolderStructure, destination.UserId, account, _managedAesFactory);
            if (parsed is null)
            {
                return (false, InvalidConfigResponse(), null);
            }

            configurations.Add(parsed);
        }

        // If every entry was null, the list is empty, and Handle then adds nothing yet still
        // reports SUCCESS.
        return (true, null, configurations);
    }

    /// <summary>
    /// Shared response for every configuration failure, from JSON parsing through destination
    /// lookups to the static check.
    /// </summary>
    private static AddRemediationCommandResponse InvalidConfigResponse() => new()
    {
        Result = HandlerResponse.ResultType.INVALID,
        ResponseKey = "REST_API_MSG_INVALID_REMEDIATION_CONFIGURATION",
        ResponseMessage = "Remediation configuration is invalid",
    };
}
