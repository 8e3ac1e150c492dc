/*
 * Applies a partial edit to one storage's scan configuration and saves the whole configuration
 * back. It loads the storage by id and deep-copies the post-actions and new-files settings as the
 * starting state. It then updates each section present in the parameters in place: core pool id,
 * new files, file tagging, Deep CDR, then move/delete remediation. The tagging and remediation
 * updaters signal rejection by throwing typed exceptions, which end the command early. Storage is
 * updated only after every section succeeds.
 */
using Newtonsoft.Json;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using System;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Exception = System.Exception;

namespace jalridex.mdcs.api.gateway;

internal sealed class UpdateScanConfigCommand : IUpdateScanConfigCommand
{
    /// <summary>
    /// The partial edit; a section left null here leaves that part of the stored configuration
    /// unchanged.
    /// </summary>
    private readonly UpdateScanConfigParameters _editScanConfigParameters;
    private readonly string                     _storageId;
    private readonly IStorageProvider           _storageProvider;
    private readonly IScanConfigUpdaterFactory  _scanConfigUpdaterFactory;

    public UpdateScanConfigCommand(UpdateScanConfigParameters editScanConfigParameters,
                                   string                     storageId,
                                   IStorageProvider           storageProvider,
                                   IScanConfigUpdaterFactory  scanConfigUpdaterFactory)
    {
        _editScanConfigParameters  = editScanConfigParameters  ?? throw new ArgumentNullException(nameof(editScanConfigParameters));
        _storageId                 = storageId                 ?? throw new ArgumentNullException(nameof(storageId));
        _storageProvider           = storageProvider           ?? throw new ArgumentNullException(nameof(storageProvider));
        _scanConfigUpdaterFactory  = scanConfigUpdaterFactory  ?? throw new ArgumentNullException(nameof(scanConfigUpdaterFactory));
    }

    public async Task<UpdateScanConfigDto> Execute(CancellationToken cancellationToken = new())
    {
        cancellationToken.ThrowIfCancellationRequested();

        Storage? storage = await _storageProvider.GetById(_storageId, cancellationToken).ConfigureAwait(false);

        if (storage is null)
        {
            return new UpdateScanConfigDto
            {
                UpdateScanConfigResult = UpdateScanConfigDto.UpdateScanConfigResultType.FailedStorageNotFound,
                ResponseMessage        = UiLocalizationMessage.PostActions.UpdateScanConfigFailedStorageNotFound,
                ResponseKey            = UiLocalizationKey.PostActions.UpdateScanConfigFailedStorageNotFound
            };
        }

        // currentScanConfig is the loaded object itself and is edited in place below. The copies
        // taken here are the only record of the settings as they were before this request.
        ScanConfig                         currentScanConfig                                                              = storage.ScanConfig;
        (PostActionsScanConfig? initialPostActionsScanConfig, NewFilesScanConfig? initialNewFilesScanConfig) = CloneScanConfig(currentScanConfig);

        // If copying failed, CloneScanConfig returns both nulls and the command stops before
        // anything is modified. This is reported as FailedToUpdateStorage with the cannot-process
        // key.
        if (initialPostActionsScanConfig is null || initialNewFilesScanConfig is null)
        {
            return new UpdateScanConfigDto
            {
                UpdateScanConfigResult = UpdateScanConfigDto.UpdateScanConfigResultType.FailedToUpdateStorage,
                ResponseKey            = UiLocalizationKey.PostActions.UpdateScanConfigFailedCannotProcessPostActionsConfig,
                ResponseMessage        = UiLocalizationMessage.PostActions.UpdateScanConfigFailedCannotProcessPostActionsConfig
            };
        }

        // The DTO is created early so the exception handlers below can fill in their results. If
        // the command returns from one of them, ModifiedPostActionsScanConfig is still the empty
        // object made here.
        var updateScanConfigDto = new UpdateScanConfigDto
        {
            Storage                  = storage,
            InitialPostActionsScanConfig = initialPostActionsScanConfig,
            ModifiedPostActionsScanConfig = new PostActionsScanConfig () // Initialize this so that there will be an available object to hold new configurations holder for post actions
        };

        // A null, empty or whitespace CorePoolId keeps the current pool; only a non-blank value
        // replaces it.
        if (!_editScanConfigParameters.CorePoolId.IsNullOrWhiteSpace()) {
            currentScanConfig.CorePoolId = _editScanConfigParameters.CorePoolId!;    
        }

        NewFilesScanConfigDto? newFilesScanConfigDto = _editScanConfigParameters.NewFilesScanConfig;

        // The updater gets the pre-edit copy of the new-files settings and the live ScanConfig.
        // The initial and modified settings it returns are kept on the DTO as a tuple.
        if (newFilesScanConfigDto != null)
        {
            (NewFilesScanConfig initialConfig, NewFilesScanConfig modifiedConfig)
                = await _scanConfigUpdaterFactory.CreateNewFilesScanConfigUpdater(_storageId, initialNewFilesScanConfig)
                                                 .UpdateNewFilesScanConfig(newFilesScanConfigDto, currentScanConfig, cancellationToken)
                                                 .ConfigureAwait(false);

            updateScanConfigDto.NewFilesScanConfig = (initialConfig, modifiedConfig);
        }

        // update file tagging config 
        FileTaggingConfigDto? fileTaggingConfigDto = _editScanConfigParameters.PostActionsScanConfig?.FileTaggingConfig;
        // Tagging is updated only when the section, its enabled flag and its tag list are all
        // non-null; otherwise the stored tagging settings stay as they are.
        if (fileTaggingConfigDto != null && fileTaggingConfigDto.IsTaggingPostActionEnabled != null && fileTaggingConfigDto.FileTags != null)
        {
            try
            {
                currentScanConfig.PostActionsScanConfig.FileTaggingConfig = _scanConfigUpdaterFactory.CreateFileTaggingConfigUpdater()
                                                .UpdateFileTaggingConfig(currentScanConfig.PostActionsScanConfig.FileTaggingConfig, _editScanConfigParameters.PostActionsScanConfig.FileTaggingConfig);
            }
            catch (UpdateFileTaggingException ex)
            {
                // FileTaggingResult is always copied from the exception, but the overall result is
                // overwritten only when the exception supplies one. Returning here skips Deep CDR,
                // remediation and the storage Update, so this command writes none of the earlier
                // in-place changes.
                updateScanConfigDto.FileTaggingResult = ex.FileTaggingResult;
                if(ex.UpdateScanConfigDtoResultType != null)
                {
                    updateScanConfigDto.UpdateScanConfigResult = ex.UpdateScanConfigDtoResultType;
                }
                return AttachKeyAndMessageFromException(updateScanConfigDto, ex);
            }
        }

        // update deep cdr config
        DeepCdrConfigDto? deepCdrConfigDto = _editScanConfigParameters.PostActionsScanConfig?.DeepCdrConfig;
        // Deep CDR needs both the enabled flag and the original-file handling type. Unlike tagging
        // and remediation, nothing here catches an exception from this updater, so it propagates
        // out of Execute.
        if (deepCdrConfigDto != null && deepCdrConfigDto.IsDeepCdrPostActionEnabled != null && deepCdrConfigDto.DeepCdrOriginalFileHandlingType != null) {
            currentScanConfig.PostActionsScanConfig.DeepCdrConfig = _scanConfigUpdaterFactory.CreateDeepCdrConfigUpdater().UpdateDeepCdrConfig(currentScanConfig.PostActionsScanConfig.DeepCdrConfig, _editScanConfigParameters.PostActionsScanConfig.DeepCdrConfig);
        }

        // Remediation is updated whenever its section is present, and its updater also receives
        // the storage id.
        if (_editScanConfigParameters.PostActionsScanConfig?.MoveDeleteRemediationConfig != null)
        {
            MoveDeleteRemediationConfigDto moveDeleteRemediationConfigDto = _editScanConfigParameters.PostActionsScanConfig?.MoveDeleteRemediationConfig!;

            try
            {
                currentScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                    = await _scanConfigUpdaterFactory.CreateMoveDeleteConfigUpdater()
                                                     .UpdateMoveDeleteRemediationConfig(currentScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig,
                                                         moveDeleteRemediationConfigDto,
                                                         storage.Id)
                                                     .ConfigureAwait(false);
            }
            catch (UpdateMoveDeleteRemediationException ex)
            {
                // Same handling as tagging: the section result comes from the exception, the
                // overall result changes only when one is supplied, and the command returns
                // without the storage Update.
                updateScanConfigDto.MoveDeleteRemediationResult = ex.MoveDeleteRemediationResult;
                if(ex.UpdateScanConfigDtoResultType != null)
                {
                    updateScanConfigDto.UpdateScanConfigResult = ex.UpdateScanConfigDtoResultType;
                }
                return AttachKeyAndMessageFromException(updateScanConfigDto, ex);
            }
        }
        // The modified post-actions config is recorded only once every post-action updater has
        // succeeded.
        updateScanConfigDto.ModifiedPostActionsScanConfig = currentScanConfig.PostActionsScanConfig;
        // The whole ScanConfig, including the core pool and new-files changes made earlier, is
        // written in this single Update call.
        await _storageProvider.Update(_storageId, StorageUpdateDefinitions.ScanConfig(currentScanConfig), cancellationToken)
                              .ConfigureAwait(false);

        updateScanConfigDto.UpdateScanConfigResult = UpdateScanConfigDto.UpdateScanConfigResultType.Success;
        updateScanConfigDto.ResponseKey            = "REST_API_MSG_SUCCESS";
        updateScanConfigDto.ResponseMessage        = "Successful request";

        return updateScanConfigDto;
    }

    /// <summary>
    /// Returns deep copies of both sections, or (null, null) when copying throws
    /// SerializationException or ArgumentException. That case is logged; any other exception type
    /// is not caught and propagates.
    /// </summary>
    private static (PostActionsScanConfig?, NewFilesScanConfig?) CloneScanConfig(ScanConfig currentScanConfig)
    {
        try
        {
            return (currentScanConfig.PostActionsScanConfig.DeepCopy(), currentScanConfig.NewFilesScanConfig.DeepCopy());
        }
        catch (Exception e) when (e is SerializationException or ArgumentException)
        {
            ServiceLogger.LogException(LoggerName.Api,
                                       "Error encountered when serializing PostActionsScanConfig and NewFilesScanConfig. Cannot serialize object.",
                                       e,
                                       LogLevel.Error);

            return (null, null);
        }
    }

    /// <summary>
    /// Copies the exception's MessageKey and Message onto the DTO as its response key and message,
    /// and returns the same DTO instance.
    /// </summary>
    private static UpdateScanConfigDto AttachKeyAndMessageFromException(UpdateScanConfigDto updateScanConfigDto, UpdateScanConfigCommandException ex) {
        updateScanConfigDto.ResponseKey = ex.MessageKey;
        updateScanConfigDto.ResponseMessage = ex.Message;
        return updateScanConfigDto;
    }

}
