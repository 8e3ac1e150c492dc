/*
 * Validates a proposed update to an existing remediation and returns either the first error found
 * or an Ok response carrying the update DTO. Handle runs fixed steps, each able to stop with an
 * error. It checks that the remediation exists, rebuilds move/copy configuration from the
 * destination storage and account, and validates configuration against the effective type and
 * handling type. It then checks duplicates and conflicts among the workflow's other remediations,
 * confirms the workflow exists and no scan is in progress, and finally sends a
 * RemediationValidatorRequest. Both configuration steps overwrite the DTO's Configuration in
 * place, so later steps and the caller see the sanitized value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace jalridex.mdss.workflowmanager.service;

internal class ValidateUpdateRemediationCommandHandler(
	ICachedProviderFactory cachedProviderFactory,
	IReadCachedProvider<NewStorage> storageCachedProvider,
	IReadCachedProvider<AccountDto> accountCachedProvider,
	IRemediationsRepository remediationsRepository,
	IMediator mediator,
	IManagedAesFactory managedAesFactory
) : IRequestHandler<ValidateUpdateRemediationCommandRequest, ValidateUpdateRemediationCommandResponse>
{
	private readonly IReadCachedProvider<NewStorage> _storageCachedProvider = storageCachedProvider;
	private readonly IReadCachedProvider<AccountDto> _accountCachedProvider = accountCachedProvider;
	private readonly IRemediationsRepository _remediationsRepository = remediationsRepository;
	private readonly IMediator _mediator = mediator;
	private readonly IManagedAesFactory _managedAesFactory = managedAesFactory;
	/// <summary>
	/// Created once per handler instance; used only to confirm the remediation's workflow still
	/// exists.
	/// </summary>
	private readonly IExtendedCachedProvider<WorkflowCacheDto, Workflow> _workflowCachedProvider = cachedProviderFactory.CreateWorkflowCachedProvider();

	public async Task<ValidateUpdateRemediationCommandResponse> Handle(ValidateUpdateRemediationCommandRequest request, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();

		var remediation = await _remediationsRepository.GetById(request.Id, cancellationToken);
		var notFoundResponse = CreateNotFoundRemediationResponseIfNull(remediation);
		if (notFoundResponse is not null)
		{
			return notFoundResponse;
		}

		var updateDto = request.UpdateRemediationDto;
		// Safe to dereference because the null case returned above.
		var currentRemediation = remediation!;

		// Must run before ValidateConfigurationAndSanitize. It can replace Configuration with a
		// rebuilt move/copy configuration, and that replacement is what the generic validation
		// then checks.
		var (success, earlyResponse) = await TryApplyMoveCopyConfiguration(updateDto, currentRemediation, cancellationToken);
		if (!success)
		{
			return earlyResponse!;
		}

		var configErrors = ValidateConfigurationAndSanitize(currentRemediation, updateDto);
		if (configErrors is not null)
		{
			return configErrors;
		}

		// Conflict checks only run when Type or HandlingType is supplied; an update that omits both
		// skips them entirely.
		var conflictResult = await ValidateTypeAndConflicts(currentRemediation, updateDto, cancellationToken);
		if (conflictResult is not null)
		{
			return conflictResult;
		}

		var workflow = await _workflowCachedProvider.GetById(currentRemediation.WorkflowId, cancellationToken);

		var workflowNotFound = CreateWorkflowNotFoundResponseIfNull(workflow);
		if (workflowNotFound is not null)
		{
			return workflowNotFound;
		}

		// workflow is non-null here because the not-found check returned otherwise.
		var scanInProgressResult = await ValidateNoScanInProgress(workflow!.Id, cancellationToken);
		if (scanInProgressResult is not null)
		{
			return scanInProgressResult;
		}

		// Passes the update's own Type and IsEnabled, not the merged values. An update that leaves
		// Type null, or IsEnabled null or false, therefore always passes this validator.
		var remediationValidatorResponse = await ValidateRemediationWithMediator(currentRemediation, updateDto, cancellationToken);
		if (remediationValidatorResponse is not null)
		{
			return remediationValidatorResponse;
		}

		// The returned DTO is the same instance as the request's, carrying any Configuration
		// rewritten by the earlier steps.
		return new ValidateUpdateRemediationCommandResponse
		{
			Result = HandlerResponse.ResultType.Ok,
			SanitizedUpdateRemediationDto = updateDto,
		};
	}

	private static ValidateUpdateRemediationCommandResponse? CreateNotFoundRemediationResponseIfNull(Remediation? remediation)
	{
		if (remediation is not null)
		{
			return null;
		}

		return new ValidateUpdateRemediationCommandResponse
		{
			Result = HandlerResponse.ResultType.Error,
			ResponseKey = "REST_API_MSG_UNABLE_TO_GET_REMEDIATION_NOT_FOUND",
			ResponseMessage = "We were unable to retrieve the Remediation. It could not be found.",
		};
	}

	private async Task<(bool success, ValidateUpdateRemediationCommandResponse? errorResponse)> TryApplyMoveCopyConfiguration(UpdateRemediationDto updateDto, Remediation remediation, CancellationToken cancellationToken)
	{
		// Nothing to rebuild when the update carries no configuration or the effective handling
		// type is not move or copy.
		if (updateDto.Configuration == null || !IsRemediationConfigurationCopyOrMove(updateDto, remediation))
		{
			return (true, null);
		}

		var (success, errorMessage, sanitizedConfig) = await HandleMoveCopyConfigUpdate(updateDto, cancellationToken);
		if (!success)
		{
			return (false, errorMessage);
		}
		// Replaces the caller-supplied JSON with the configuration rebuilt by
		// RemediationConfigHelper.
		updateDto.Configuration = sanitizedConfig!;
		return (true, null);
	}

	private static ValidateUpdateRemediationCommandResponse? ValidateConfigurationAndSanitize(Remediation remediation, UpdateRemediationDto dto)
	{
		var (success, errorMessage) = ValidateConfiguration(remediation, dto);
		if (!success)
		{
			return errorMessage;
		}
		return null;
	}

	private async Task<ValidateUpdateRemediationCommandResponse?> ValidateTypeAndConflicts(Remediation remediation, UpdateRemediationDto updateRemediationDto, CancellationToken cancellationToken)
	{
		if (!updateRemediationDto.Type.HasValue && !updateRemediationDto.HandlingType.HasValue)
		{
			return null;
		}

		// Includes the remediation being updated, so each check below either excludes it by Id or
		// reasons about it explicitly.
		var existingRemediations = (await _remediationsRepository.GetByWorkflowId(remediation.WorkflowId, cancellationToken)).ToList();

		// Ordinal Id comparison skips the remediation itself, so re-sending its current Type is
		// not a duplicate. Another remediation of that type in the same workflow is.
		if (updateRemediationDto.Type.HasValue && existingRemediations.Any(o => !string.Equals(o.Id, remediation.Id, StringComparison.Ordinal) && o.Type == updateRemediationDto.Type.Value))
		{
			return new ValidateUpdateRemediationCommandResponse
			{
				Result = HandlerResponse.ResultType.Error,
				ResponseKey = "REST_API_MSG_ALREADY_EXISTS",
				ResponseMessage = "Remediation already exists for this workflow.",
			};
		}

		if (RemediationConflictsWithDeleteEmptyFolders(remediation, updateRemediationDto, existingRemediations))
		{
			return new ValidateUpdateRemediationCommandResponse
			{
				Result = HandlerResponse.ResultType.Error,
				ResponseKey = "REST_API_MSG_INCOMPATIBLE_WITH_DELETE_EMPTY_FOLDERS",
				ResponseMessage = "Remediation incompatible with delete empty folders.",
			};
		}

		// Depends only on the new Type, so an update that omits Type never hits this conflict.
		if (RemediationConflictsWithReplaceOriginalObject(updateRemediationDto, existingRemediations))
		{
			return new ValidateUpdateRemediationCommandResponse
			{
				Result = HandlerResponse.ResultType.Error,
				ResponseKey = "REST_API_MSG_INCOMPATIBLE_WITH_REPLACE_ORIGINAL_OBJECT",
				ResponseMessage = "Remediation incompatible with replace original object.",
			};
		}

		return null;
	}

	private static ValidateUpdateRemediationCommandResponse? CreateWorkflowNotFoundResponseIfNull(WorkflowCacheDto? workflow)
	{
		if (workflow is not null)
		{
			return null;
		}

		return new ValidateUpdateRemediationCommandResponse
		{
			Result = HandlerResponse.ResultType.Error,
			ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_CONFIGURATION_NOT_FOUND",
			ResponseMessage = "We were unable to retrieve the workflow. It could not be found.",
		};
	}

	/// <summary>
	/// Any non-Ok result from the scan-in-progress handler is copied field by field, including its
	/// message parameters.
	/// </summary>
	private async Task<ValidateUpdateRemediationCommandResponse?> ValidateNoScanInProgress(string workflowId, CancellationToken cancellationToken)
	{
		var scanInProgressValidatorRequest = new WorkflowScanInProgressValidatorRequest
		{
			WorkflowId = workflowId,
		};

		var scanInProgressValidatorResponse = await _mediator.Send(scanInProgressValidatorRequest, cancellationToken);
		if (scanInProgressValidatorResponse.Result != HandlerResponse.ResultType.Ok)
		{
			return new ValidateUpdateRemediationCommandResponse
			{
				Result = scanInProgressValidatorResponse.Result,
				ResponseMessage = scanInProgressValidatorResponse.ResponseMessage,
				ResponseKey = scanInProgressValidatorResponse.ResponseKey,
				ResponseMessageParams = scanInProgressValidatorResponse.ResponseMessageParams,
			};
		}

		return null;
	}

	/// <summary>
	/// Uses the update's WorkflowId when supplied and otherwise falls back to the stored one.
	/// </summary>
	private async Task<ValidateUpdateRemediationCommandResponse?> ValidateRemediationWithMediator(Remediation remediation, UpdateRemediationDto updateDto, CancellationToken cancellationToken)
	{
		var remediationValidatorRequest = new RemediationValidatorRequest
		{
			WorkflowId = updateDto.WorkflowId ?? remediation.WorkflowId,
			IsEnabled = updateDto.IsEnabled,
			Type = updateDto.Type,
		};

		var remediationValidatorResponse = await _mediator.Send(remediationValidatorRequest, cancellationToken);
		if (remediationValidatorResponse.Result != HandlerResponse.ResultType.Ok)
		{
			return new ValidateUpdateRemediationCommandResponse
			{
				Result = remediationValidatorResponse.Result,
				ResponseKey = remediationValidatorResponse.ResponseKey,
				ResponseMessage = remediationValidatorResponse.ResponseMessage,
				ResponseMessageParams = remediationValidatorResponse.ResponseMessageParams,
			};
		}

		return null;
	}

	/// <summary>
	/// A HandlingType in the update takes precedence. The stored handling type is consulted only
	/// when the update omits it, so an update switching away from move/copy returns whatever
	/// IsTypeMoveOrCopy says about the new value.
	/// </summary>
	private static bool IsRemediationConfigurationCopyOrMove(UpdateRemediationDto dto, Remediation remediation)
	{
		if (dto.HandlingType.IsTypeMoveOrCopy())
		{
			return true;
		}

		return !dto.HandlingType.HasValue && remediation.HandlingType.IsTypeMoveOrCopy();
	}

	private async Task<(bool success, ValidateUpdateRemediationCommandResponse? errorResponse, string? sanitizedConfig)>
		HandleMoveCopyConfigUpdate(UpdateRemediationDto dto, CancellationToken cancellationToken)
	{
		// Every failure path below (unparsable JSON, blank destination, missing storage or
		// account, failed parse) returns the same generic invalid-configuration response.
		var tempConfig = JsonParser<MoveCopyRemediationConfigInternalDto>.Deserialize(dto.Configuration!);
		if (tempConfig == null)
		{
			return (false, InvalidConfigResponse(), null);
		}

		if (string.IsNullOrWhiteSpace(tempConfig.DestinationStorageId))
		{
			return (false, InvalidConfigResponse(), null);
		}

		var destinationStorage = await _storageCachedProvider.GetById(tempConfig.DestinationStorageId, cancellationToken);
		if (destinationStorage == null)
		{
			return (false, InvalidConfigResponse(), null);
		}

		// The account is looked up through the destination storage's AccountId, not through
		// anything in the request.
		var account = await _accountCachedProvider.GetById(destinationStorage.AccountId, cancellationToken);
		if (account == null)
		{
			return (false, InvalidConfigResponse(), null);
		}

		var sanitizedConfig =
			RemediationConfigHelper.ParseConfiguration(destinationStorage, tempConfig.KeepFolderStructure, tempConfig.UserId, account, _managedAesFactory);
		if (sanitizedConfig == null)
		{
			return (false, InvalidConfigResponse(), null);
		}

		return (true, null, sanitizedConfig);
	}

	private static (bool success, ValidateUpdateRemediationCommandResponse? errorResponse)
		ValidateConfiguration(Remediation remediation, UpdateRemediationDto dto)
	{
		// Runs only when the update touches configuration, Type or HandlingType. Each value is
		// merged over the stored one, so changing just Type revalidates the stored configuration
		// against the new type. A whitespace but non-null Configuration is passed as is instead of
		// falling back.
		if (!string.IsNullOrWhiteSpace(dto.Configuration) || dto.Type != null || dto.HandlingType != null)
		{
			var remediationType = dto.Type ?? remediation.Type;
			var handlingType = dto.HandlingType ?? remediation.HandlingType;

			var (success, sanitized) = RemediationConfigHelper.ValidateConfiguration(
				remediationType, handlingType, dto.Configuration ?? remediation.Configuration);

			if (!success)
			{
				return (false, new ValidateUpdateRemediationCommandResponse
				{
					Result = HandlerResponse.ResultType.Error,
					ResponseKey = "REST_API_MSG_INVALID_REMEDIATION_CONFIGURATION",
					ResponseMessage = "Remediation configuration is invalid",
				});
			}
			// Replaces Configuration with the helper's sanitized output so the caller stores that
			// form.
			dto.Configuration = sanitized;
		}
		return (true, null);
	}

	private static bool RemediationConflictsWithReplaceOriginalObject(
		UpdateRemediationDto updateRemediationDto,
		List<Remediation> existingRemediations)
	{
		// Only the first enabled DeepCdr remediation is examined.
		var deepCdrRemediation = existingRemediations.FirstOrDefault(
			r => r is { Type: RemediationType.DeepCdr, IsEnabled: true });

		if (deepCdrRemediation == null)
		{
			return false;
		}

		var currentConfig = JsonParser<DeepCdrRemediationConfigDto>.Deserialize(deepCdrRemediation.Configuration);
		// A DeepCdr configuration that cannot be parsed, or lacks ReplaceOriginalObject set to
		// true, means no conflict.
		if (currentConfig?.ReplaceOriginalObject != true)
		{
			return false;
		}

		var newType = updateRemediationDto.Type;

		// StoreMetaDefenderNetwork is absent from this list, so it is not blocked by
		// ReplaceOriginalObject even though it counts as a file remediation elsewhere.
		return newType is RemediationType.StoreLocal
			or RemediationType.StoreMetadefender
			or RemediationType.StoreAzureBlob
			or RemediationType.StoreS3;
	}

	private static bool RemediationConflictsWithDeleteEmptyFolders(
		Remediation remediation,
		UpdateRemediationDto updateRemediationDto,
		List<Remediation> existingRemediations)
	{
		// All three must hold. Example: an enabled DeleteEmptyFolders exists, this StoreS3
		// remediation is the workflow's only file remediation with Move or Delete, and the update
		// sets HandlingType to a value other than Move or Delete. That gives a conflict.
		var conflict = existingRemediations.Any(o =>
			o is { Type: RemediationType.DeleteEmptyFolders, IsEnabled: true }) &&
				IsLastMoveOrDeleteRemediation(remediation.Id, existingRemediations) &&
					(IsRemediationTypeChangedFromMove(remediation, updateRemediationDto) ||
						IsRemediationTypeChangedFromDelete(remediation, updateRemediationDto));
		return conflict;
	}

	private static bool IsLastMoveOrDeleteRemediation(string remediationId, List<Remediation> remediations)
	{
		// True when no other remediation, excluded by Id, is a file-type remediation with Delete
		// or Move handling.
		return !remediations.Any(r =>
			!string.Equals(r.Id, remediationId, StringComparison.Ordinal) &&
			IsFileRemediation(r.Type) &&
			r.HandlingType is RemediationHandlingType.Delete or RemediationHandlingType.Move);
	}

	private static bool IsRemediationTypeChangedFromMove(Remediation remediation, UpdateRemediationDto updateRemediationDto)
	{
		var currentIsMove = IsFileRemediation(remediation.Type) && remediation.HandlingType == RemediationHandlingType.Move;
		// A null new Type means the type stays unchanged, so it is treated like staying a file
		// remediation.
		var newTypeIsFileOrNull = IsFileRemediation(updateRemediationDto.Type) || !updateRemediationDto.Type.HasValue;
		var handlingTypeChanged = IsHandlingTypeChangingAwayFromMoveOrDelete(updateRemediationDto.HandlingType);

		return currentIsMove && newTypeIsFileOrNull && handlingTypeChanged;
	}

	private static bool IsRemediationTypeChangedFromDelete(Remediation remediation, UpdateRemediationDto updateRemediationDto)
	{
		var currentIsDelete = IsFileRemediation(remediation.Type) && remediation.HandlingType == RemediationHandlingType.Delete;
		var newTypeIsFileOrNull = IsFileRemediation(updateRemediationDto.Type) || !updateRemediationDto.Type.HasValue;
		var handlingTypeChanged = IsHandlingTypeChangingAwayFromMoveOrDelete(updateRemediationDto.HandlingType);

		return currentIsDelete && newTypeIsFileOrNull && handlingTypeChanged;
	}

	/// <summary>
	/// A null handling type returns false, so an update that omits HandlingType never counts as
	/// moving away from Move or Delete.
	/// </summary>
	private static bool IsHandlingTypeChangingAwayFromMoveOrDelete(RemediationHandlingType? handlingType)
	{
		return handlingType.HasValue && handlingType.Value != RemediationHandlingType.Delete &&
			   handlingType.Value != RemediationHandlingType.Move;
	}

	/// <summary>
	/// The five store types treated as file remediations by the delete-empty-folders checks.
	/// </summary>
	private static readonly HashSet<RemediationType> FileRemediationTypes = new()
	{
		RemediationType.StoreLocal,
		RemediationType.StoreMetadefender,
		RemediationType.StoreS3,
		RemediationType.StoreMetaDefenderNetwork,
		RemediationType.StoreAzureBlob,
	};

	/// <summary>
	/// A null type is never a file remediation.
	/// </summary>
	private static bool IsFileRemediation(RemediationType? type) => type.HasValue && FileRemediationTypes.Contains(type.Value);

	private static ValidateUpdateRemediationCommandResponse InvalidConfigResponse()
	{
		return new ValidateUpdateRemediationCommandResponse
		{
			Result = HandlerResponse.ResultType.Error,
			ResponseKey = "REST_API_MSG_INVALID_REMEDIATION_CONFIGURATION",
			ResponseMessage = "Remediation configuration is invalid",
		};
	}
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class ValidateUpdateRemediationCommandRequest : IRequest<ValidateUpdateRemediationCommandResponse>
{
	/// <summary>
	/// Id of the stored remediation that the update targets.
	/// </summary>
	internal required string Id { get; init; }
	internal required UpdateRemediationDto UpdateRemediationDto { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class ValidateUpdateRemediationCommandResponse : HandlerResponse
{
	/// <summary>
	/// Set only on Ok results; error responses leave it null.
	/// </summary>
	internal UpdateRemediationDto? SanitizedUpdateRemediationDto { get; init; }
}
