/*
 * Handles EventBridge Terraform work that arrives over the event bus: generating a deploy script
 * from request settings, returning a stored script, running a Terraform command in a working
 * directory, and clearing everything kept for a storage id. OnStarted subscribes four private
 * handlers to the bus. Each handler first checks its token and records its event id in a shared
 * map of cancellation sources, then does its work. Scripts and state files are kept through
 * providers keyed by storage id. The replace helpers delete any existing record before adding the
 * new one, so a storage id that already had a record ends up with the new one in its place.
 * Generation and retrieval answer with RPC responses, while run and clean report their outcome
 * only through the log.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdcs.eventbus;

namespace jalridex.mdcs.terraform.service
{
    /// <summary>
    /// The only mutable state is the cancellation-source map. Every collaborator is injected
    /// through the constructor and must be non-null.
    /// </summary>
    public sealed class EventBridgeTerraformService : IEventBridgeTerraformService
    {
        private readonly IEventBridgeDeployTerraformScriptFactory _bridgeDeployTerraformScriptFactory;
        private readonly IEventBusService _eventBusService;
        private readonly ITerraformScriptProvider _terraformScriptProvider;
        private readonly ITerraformStateFileProvider _terraformStateFileProvider;
        private readonly ITerraformScriptRunnerService _terraformScriptRunnerService;
        /// <summary>
        /// Supplies the AES helper that encrypts the request's secret key before it is placed in
        /// script metadata. In this class a non-empty secret key only enters metadata in encrypted,
        /// base64 form.
        /// </summary>
        private readonly IManagedAesFactory _managedAesFactory;

        /// <summary>
        /// Maps an event id to a cancellation source. RegisterCancellationToken adds entries. The
        /// only removal path is the callback that runs when the handler's token is cancelled, and
        /// that callback also cancels and disposes the removed source.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, CancellationTokenSource> _cancellationSources =
            new();

        /// <summary>
        /// Each dependency is checked in turn, and the first null one throws ArgumentNullException
        /// naming that parameter, so no instance is created with a missing collaborator.
        /// </summary>
        public EventBridgeTerraformService(IEventBusService eventBusService, ITerraformScriptRunnerService terraformScriptRunnerService,
            IEventBridgeDeployTerraformScriptFactory bridgeDeployTerraformScriptFactory, ITerraformScriptProvider terraformScriptProvider,
            ITerraformStateFileProvider terraformStateFileProvider, IManagedAesFactory managedAesFactory)
        {
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
            _terraformScriptRunnerService = terraformScriptRunnerService ??
                                            throw new ArgumentNullException(nameof(terraformScriptRunnerService));
            _terraformScriptProvider = terraformScriptProvider ??
                                       throw new ArgumentNullException(nameof(terraformScriptProvider));
            _bridgeDeployTerraformScriptFactory = bridgeDeployTerraformScriptFactory ??
                                                  throw new ArgumentNullException(
                                                      nameof(bridgeDeployTerraformScriptFactory));
            _terraformStateFileProvider = terraformStateFileProvider ??
                                          throw new ArgumentNullException(nameof(terraformStateFileProvider));
            _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        }

        /// <summary>
        /// A token that is already cancelled throws before any subscription is made, so no handlers
        /// are wired. Otherwise the same token is passed to all four subscriptions, in the order
        /// generate, run, clean, get.
        /// </summary>
        public void OnStarted(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            _eventBusService.SubscribeToGenerateTerraformScriptRpcEvent(GenerateEventBridgeTerraformScript, cancellationToken);

            _eventBusService.SubscribeToRunTerraformScriptEvent(RunEventBridgeTerraformScript, cancellationToken);

            _eventBusService.SubscribeToCleanTerraformEnvironmentEvent(CleanEventBridgeTerraformEnvironment, cancellationToken);

            _eventBusService.SubscribeToGetTerraformScriptRpcEvent(GetTerraformScript, cancellationToken);
        }

        /// <summary>
        /// Looks up the script by storage id and returns its text together with the metadata
        /// fields. A missing script gives a Warning result rather than an error. Inside the try
        /// block, cancellation and any other exception become Error responses instead of
        /// propagating. The encrypted SecretKey is not copied into the response.
        /// </summary>
        private async Task<GetTerraformScriptRpcResponse> GetTerraformScript(
            RetrieveTerraformScriptRpcEvent getTerraformScriptEvent, CancellationToken cancellationToken)
        {
            // This check and the registration below run outside the try block, in this handler and
            // in the others. A token already cancelled on entry therefore throws
            // OperationCanceledException to the caller instead of producing the cancelled response
            // from the catch.
            cancellationToken.ThrowIfCancellationRequested();

            RegisterCancellationToken(getTerraformScriptEvent.Id, cancellationToken);
            try
            {
                var terraformScript =
                    await _terraformScriptProvider.GetByStorageId(getTerraformScriptEvent.StorageId, cancellationToken)
                        .ConfigureAwait(false);

                if (terraformScript == null)
                {
                    return new GetTerraformScriptRpcResponse
                    {
                        Result = GetTerraformScriptRpcResponse.ResultType.Warning,
                        ResponseKey = "REST_API_MSG_GET_TERRAFORM_SCRIPT_NOT_FOUND",
                        ResponseMessage = "An error has occurred. Terraform script not found"
                    };
                }

                // This is a direct cast. A stored script whose Metadata is a different type throws
                // InvalidCastException here, which falls into the general catch and yields the
                // GET_TERRAFORM_SCRIPT_ERROR response.
                var metadata = (EventBridgeTerraformScriptMetadata)terraformScript.Metadata;

                // The script bytes are decoded with Encoding.Default, while generation stores them
                // with Encoding.ASCII. For ASCII-only content both produce the same text.
                return new GetTerraformScriptRpcResponse
                {
                    Result = GetTerraformScriptRpcResponse.ResultType.Succeed,
                    TerraformScript = Encoding.Default.GetString(terraformScript.File.Content),
                    StorageId = terraformScript.StorageId,
                    IsEventBridgeEnabled = metadata.IsEventBridgeEnabled,
                    Prefix = metadata.Prefix,
                    AssumeRoleArn = metadata.AssumeRoleArn,
                    Region = metadata.Region,
                    AccessKey = metadata.AccessKey,
                    BucketName = metadata.BucketName,
                    ApiValue = metadata.ApiValue,
                    ApiEndpoint = metadata.ApiEndpoint,
                    UseIamRole = metadata.UseIamRole,
                };
            }
            catch (OperationCanceledException)
            {
                ServiceLogger.Log(LoggerName.EventBridgeTerraformTask,
                    "GetTerraformScript operation was cancelled",
                    LogLevel.Info);
                return new GetTerraformScriptRpcResponse
                {
                    Result = GetTerraformScriptRpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_OPERATION_CANCELLED",
                    ResponseMessage = "Operation cancelled"
                };
            }
            catch (Exception e)
            {
                ServiceLogger.LogException(LoggerName.EventBridgeTerraformTask,
                    "GetTerraformScript: An error has occurred", e, LogLevel.Error);
                return new GetTerraformScriptRpcResponse
                {
                    Result = GetTerraformScriptRpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_GET_TERRAFORM_SCRIPT_ERROR",
                    ResponseMessage = "An error has occurred when trying to get Terraform script"
                };
            }
        }

        /// <summary>
        /// Removes what is tied to a storage id in a fixed order: the working directory first, then
        /// the stored script, then the stored state file. If no directory path is resolved, or the
        /// delete reports false, the method returns before touching the database, and both records
        /// are left as they are.
        /// </summary>
        private async Task CleanEventBridgeTerraformEnvironment(
            CleanEventBridgeTerraformEnvEvent cleanTerraformEnvironmentEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            RegisterCancellationToken(cleanTerraformEnvironmentEvent.Id, cancellationToken);
            try
            {
                var workingDirectory = TerraformEnvironmentHelper.GetWorkingDirectory(cleanTerraformEnvironmentEvent.StorageId);

                if (string.IsNullOrWhiteSpace(workingDirectory))
                {
                    return;
                }

                var result = TerraformEnvironmentHelper.DeleteWorkingDirectory(workingDirectory);

                if (!result)
                {
                    return;
                }

                ServiceLogger.Log(LoggerName.EventBridgeTerraformTask, "Terraform workspace for (" + cleanTerraformEnvironmentEvent.StorageId + ") was removed", LogLevel.Info);

                // The script and state-file lookups are independent. A missing script does not
                // prevent the state file from being deleted, and the reverse also holds.
                var script = await _terraformScriptProvider.GetByStorageId(cleanTerraformEnvironmentEvent.StorageId, cancellationToken)
                                                                .ConfigureAwait(false);
                if (script != null)
                {
                    await _terraformScriptProvider.Delete(script.Id, cancellationToken)
                                                        .ConfigureAwait(false);
                    ServiceLogger.Log(LoggerName.EventBridgeTerraformTask, "Terraform script (" + script.Id + ") was removed", LogLevel.Info);
                }

                var stateFile = await _terraformStateFileProvider.GetByStorageId(cleanTerraformEnvironmentEvent.StorageId, cancellationToken)
                                                                .ConfigureAwait(false);
                if (stateFile != null)
                {
                    await _terraformStateFileProvider.Delete(stateFile.Id, cancellationToken)
                                                     .ConfigureAwait(false);
                    ServiceLogger.Log(LoggerName.EventBridgeTerraformTask, "Terraform state file (" + stateFile.Id + ") was removed", LogLevel.Info);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is logged at Info and any other failure at Error. Neither catch
                // rethrows, so a failed clean is visible only in the log.
                ServiceLogger.Log(LoggerName.EventBridgeTerraformTask,
                    "CleanTerraformEnvironment operation was cancelled",
                    LogLevel.Info);
            }
            catch (Exception e)
            {
                ServiceLogger.LogException(LoggerName.EventBridgeTerraformTask,
                    "CleanTerraformEnvironment: An error has occurred",
                    e,
                    LogLevel.Error);
            }
        }

        /// <summary>
        /// Writes the stored script, and the stored state if there is one, into the working
        /// directory. It then runs terraform init, runs the requested command, and finally stores
        /// the state file that Terraform left on disk. Each failing step returns early, so the
        /// stored state is replaced only after both init and the command report success.
        /// </summary>
        private async Task RunEventBridgeTerraformScript(
            RunEventBridgeTerraformScriptEvent runTerraformScriptEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            RegisterCancellationToken(runTerraformScriptEvent.Id, cancellationToken);
            try
            {
                var workingDirectory = TerraformEnvironmentHelper.GetWorkingDirectory(runTerraformScriptEvent.StorageId);
                if (string.IsNullOrWhiteSpace(workingDirectory))
                {
                    ServiceLogger.Log(LoggerName.EventBridgeTerraformTask, "An error occurred during Terraform environment cannot be setup", LogLevel.Warn);
                    return;
                }

                var existScriptForStorageId = await _terraformScriptProvider.GetByStorageId(
                    runTerraformScriptEvent.StorageId, cancellationToken)
                    .ConfigureAwait(false);

                // Without a stored script there is nothing to run. The method logs a warning and
                // returns before anything is written to the working directory.
                if (existScriptForStorageId == null)
                {
                    ServiceLogger.Log(LoggerName.EventBridgeTerraformTask,
                        "There is no Terraform script for this storage id (" + runTerraformScriptEvent.StorageId + ")",
                        LogLevel.Warn);
                    return;
                }

                // The script must be on disk before init runs. It is rewritten from the stored
                // bytes on every run, so edits made to the directory copy are overwritten by the
                // database copy.
                await TerraformEnvironmentHelper.WriteTerraformScriptToFile(runTerraformScriptEvent.StorageId, workingDirectory, existScriptForStorageId.File.Content, cancellationToken)
                                                .ConfigureAwait(false);

                // The previous state record is fetched once here and passed to
                // ReplaceDbTerraformStateFile later, so its Id is the record deleted after a
                // successful command. When no state is stored, no state file is written by this
                // method.
                var stateFile = await _terraformStateFileProvider.GetByStorageId(runTerraformScriptEvent.StorageId, cancellationToken)
                                                                .ConfigureAwait(false);

                if (stateFile != null)
                {
                    await TerraformEnvironmentHelper.WriteTerraformStateToFile(workingDirectory, stateFile.BinaryFile, cancellationToken)
                                                    .ConfigureAwait(false);
                }

                // Init receives the whole stored script model, not just the directory. A false
                // result ends the run without logging anything here.
                bool terraformInitResult = await _terraformScriptRunnerService.ExecuteTerraformInitialization(
                    workingDirectory, existScriptForStorageId, cancellationToken
                ).ConfigureAwait(false);
                if (!terraformInitResult)
                {
                    return;
                }

                // The event carries the command as a number that is cast directly to
                // TerraformCommandEnum and passed to the runner with the same directory and script
                // model used for init.
                var terraformCommandResult = await _terraformScriptRunnerService
                    .ExecuteTerraformCommand(workingDirectory, (TerraformCommandEnum)runTerraformScriptEvent.TerraformCommand,
                        existScriptForStorageId, cancellationToken)
                    .ConfigureAwait(false);
                if (!terraformCommandResult)
                {
                    return;
                }

                // Passing the pre-run state record lets the helper delete that record before it
                // adds the state read back from the working directory.
                await ReplaceDbTerraformStateFile(runTerraformScriptEvent.StorageId, workingDirectory, stateFile, cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                ServiceLogger.Log(LoggerName.EventBridgeTerraformTask,
                    "RunTerraformScript operation was cancelled",
                    LogLevel.Info);
            }
            catch (Exception e)
            {
                ServiceLogger.LogException(LoggerName.EventBridgeTerraformTask,
                    "RunEventBridgeTerraformScript: An error has occurred",
                    e,
                    LogLevel.Error);
            }
        }

        /// <summary>
        /// Builds metadata from the request, asks the factory for a deploy script, stores it in
        /// place of any earlier script for the same storage id, and returns the script text. This
        /// handler catches only OperationCanceledException. Other exceptions from the AES helper,
        /// the providers or ToString propagate to the event bus.
        /// </summary>
        private async Task<GenerateTerraformScriptRpcResponse> GenerateEventBridgeTerraformScript(
            GenerateEventBridgeTerraformScriptRpcEvent generateTerraformScriptEvent,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            RegisterCancellationToken(generateTerraformScriptEvent.Id, cancellationToken);
            try
            {
                // The secret key is AES-encrypted and base64-encoded before it goes into metadata,
                // using a fresh AES instance for each request. A null, empty or whitespace key is
                // stored as an empty string instead.
                var terraformScriptMetadata = new EventBridgeTerraformScriptMetadata
                {
                    AccessKey = generateTerraformScriptEvent.AccessKey,
                    SecretKey = !string.IsNullOrWhiteSpace(generateTerraformScriptEvent.SecretKey) ? _managedAesFactory.CreateManagedAes()
                        .EncryptUtf8ToBase64(generateTerraformScriptEvent.SecretKey) : string.Empty,
                    BucketName = generateTerraformScriptEvent.BucketName,
                    ApiEndpoint = generateTerraformScriptEvent.ApiEndpoint,
                    ApiValue = generateTerraformScriptEvent.ApiValue,
                    Region = generateTerraformScriptEvent.Region,
                    StorageId = generateTerraformScriptEvent.StorageId,
                    Prefix = generateTerraformScriptEvent.Prefix,
                    IsEventBridgeEnabled = generateTerraformScriptEvent.IsEnabled,
                    UseIamRole = generateTerraformScriptEvent.UseIamRole,
                    AssumeRoleArn = generateTerraformScriptEvent.AssumeRoleArn
                };

                // A null result means the factory threw ConfigureEventBridgeException, which
                // GenerateScript has already logged, so only the error response is built here.
                var result = GenerateScript(generateTerraformScriptEvent, terraformScriptMetadata);

                if (result == null)
                {
                    return new GenerateTerraformScriptRpcResponse
                    {
                        Result = RpcResponse.ResultType.Error,
                        ResponseKey = "REST_API_MSG_FAILED_TO_GENERATE_TERRAFORM_SCRIPT",
                        ResponseMessage = "An error has occurred. Failed to generate Terraform script"
                    };
                }

                // ToString renders the generated script. A null return becomes an empty string,
                // and that empty text would then be saved and returned.
                var terraformScript = result.ToString() ?? string.Empty;

                // The content is encoded with Encoding.ASCII, which replaces any non-ASCII
                // character with '?'. The file name embeds the storage id: storage id "abc" gives
                // terraformScript_abc.tf.
                var terraformScriptStorageModel = new EventBridgeTerraformScript
                {
                    StorageId = generateTerraformScriptEvent.StorageId,
                    File = new BinaryFile
                    {
                        Content = Encoding.ASCII.GetBytes(terraformScript),
                        Name = "terraformScript_" + generateTerraformScriptEvent.StorageId + ".tf"
                    },
                    Type = TerraformProcessType.DeployingTerraform,
                    Metadata = terraformScriptMetadata
                };

                // If saving fails (Add returns false), the response is an Error. By then the
                // earlier script for this storage id has already been deleted by the replace
                // helper.
                var replaceDbResult =
                    await ReplaceDbEventBridgeTerraformScript(generateTerraformScriptEvent.StorageId, terraformScriptStorageModel, cancellationToken)
                        .ConfigureAwait(false);

                if (!replaceDbResult)
                {
                    return new GenerateTerraformScriptRpcResponse
                    {
                        Result = RpcResponse.ResultType.Error,
                        ResponseKey = "REST_API_MSG_FAILED_TO_SAVE_TERRAFORM_SCRIPT",
                        ResponseMessage = "An error has occurred. Failed to save Terraform script"
                    };
                }

                return new GenerateTerraformScriptRpcResponse
                {
                    Result = RpcResponse.ResultType.Succeed,
                    TerraformScript = terraformScript,
                    StorageId = generateTerraformScriptEvent.StorageId
                };
            }
            catch (OperationCanceledException)
            {
                ServiceLogger.Log(LoggerName.EventBridgeTerraformTask,
                    "GenerateTerraformScript operation was cancelled",
                    LogLevel.Info);
                return new GenerateTerraformScriptRpcResponse
                {
                    Result = RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_OPERATION_CANCELLED",
                    ResponseMessage = "Operation cancelled"
                };
            }
        }

        /// <summary>
        /// Wraps the factory call so that only ConfigureEventBridgeException is turned into a
        /// logged null. Any other exception passes through to the caller.
        /// </summary>
        private EventBridgeDeployTerraformScript GenerateScript(
            GenerateEventBridgeTerraformScriptRpcEvent generateTerraformScriptEvent,
            EventBridgeTerraformScriptMetadata terraformScriptMetadata)
        {
            try
            {
                var result = _bridgeDeployTerraformScriptFactory.CreateEventBridgeTerraformScript(
                    terraformScriptMetadata,
                    generateTerraformScriptEvent.UseIamRole);

                ServiceLogger.Log(LoggerName.EventBridgeTerraformTask, "EventBridge Terraform script created", LogLevel.Info);
                return result;
            }
            catch (ConfigureEventBridgeException e)
            {
                ServiceLogger.LogException(LoggerName.EventBridgeTerraformTask, e);
            }

            return null;
        }

        /// <summary>
        /// Replaces by deleting and then adding rather than updating. Any existing script is
        /// removed by its Id, then the new model is added and Add's bool is returned. These are two
        /// separate awaits, so an Add that fails or throws after the delete leaves the storage id
        /// with no script.
        /// </summary>
        private async Task<bool> ReplaceDbEventBridgeTerraformScript(string storageId, TerraformScript terraformScript, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var existScriptForStorageId =
                await _terraformScriptProvider.GetByStorageId(storageId, cancellationToken)
                    .ConfigureAwait(false);

            if (existScriptForStorageId != null)
            {
                await _terraformScriptProvider.Delete(existScriptForStorageId.Id, cancellationToken)
                    .ConfigureAwait(false);
            }

            return await _terraformScriptProvider.Add(terraformScript, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the state back from the working directory after a successful command. When the
        /// helper returns null, nothing changes and the old record survives. Otherwise the old
        /// record, if one was passed in, is deleted first, and a new EventBridgeTerraformStateFile
        /// named terraform.tfstate is added. Add's result is not checked.
        /// </summary>
        private async Task ReplaceDbTerraformStateFile(string storageId, string workingDirectory, TerraformStateFile stateFile, CancellationToken cancellationToken)
        {
            var newStateFile = await TerraformEnvironmentHelper.ReadTerraformStateFile(workingDirectory, cancellationToken)
                                                                .ConfigureAwait(false);
            if (newStateFile == null)
            {
                return;
            }

            if (stateFile != null)
            {
                await _terraformStateFileProvider.Delete(stateFile.Id, cancellationToken)
                    .ConfigureAwait(false);
            }

            await _terraformStateFileProvider.Add(new EventBridgeTerraformStateFile
                {
                    BinaryFile = new BinaryFile
                    {
                        Content = newStateFile,
                        Name = "terraform.tfstate"
                    },
                    StorageId = storageId
                }, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Creates a new source for each event and stores it under the event id. If the id is
        /// already present, TryAdd returns false and the earlier source stays mapped. The callback
        /// registered on the incoming token removes, cancels and disposes whichever source is
        /// mapped to that id once the token is cancelled.
        /// </summary>
        private void RegisterCancellationToken(Guid eventId, CancellationToken cancellationToken)
        {
            var cancellationSource = new CancellationTokenSource();
            _cancellationSources.TryAdd(eventId, cancellationSource);
            cancellationToken.Register(() =>
            {
                RemoveEventFromCancellationSources(eventId, true);
            });
        }

        /// <summary>
        /// TryRemove means a given mapped source is handled only once. A later call for the same id
        /// finds nothing and returns. The source is cancelled only when asked, and it is disposed
        /// in either case after it has left the map.
        /// </summary>
        private void RemoveEventFromCancellationSources(Guid eventId, bool shouldCancelCts)
        {
            if (!_cancellationSources.TryRemove(eventId, out var cancellationSource))
            {
                return;
            }

            if (shouldCancelCts)
            {
                cancellationSource.Cancel();
            }

            cancellationSource.Dispose();
        }
    }
}
