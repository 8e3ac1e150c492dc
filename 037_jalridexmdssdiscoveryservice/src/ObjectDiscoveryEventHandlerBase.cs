/*
 * Shared base for discovery event handlers that publishes scan state updates and discovery
 * requests through the event bus and writes structured log entries. Subclasses get the injected
 * bus and logger. Both state setters build their message through CreateUpdateScanEvent.
 * PublishRequestDiscoveryEvent serializes the scan, storage, account and workflow parts of the
 * discovery data to JSON and sends them as one RequestDiscoveryEvent. The log methods are partial
 * declarations whose bodies come from the LoggerMessage source generator, so the constructor must
 * set a logger member before they are called.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files")]
public abstract partial class ObjectDiscoveryEventHandlerBase<TLogger>
{
    /// <summary>
    /// Holds the same logger as Logger, kept as a field because a field is what the LoggerMessage
    /// generator uses for these methods, which take no logger argument.
    /// </summary>
    private readonly ILogger<TLogger> _logger;

    /// <summary>
    /// Written by PublishRequestDiscoveryEvent when any of the four metadata parts serializes to
    /// null; discoveryType only labels the entry.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "ScanMetadata or StorageMetadata or AccountMetadata or WorkflowMetadata cannot be serialized when starting {DiscoveryType} discovery"
    )]
    protected partial void LogMetadataSerializationFailed(string discoveryType);

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Skipping file with ID {FileId} in scan {ScanId} because file was moved or deleted by previous remediation action applied"
    )]
    protected partial void LogSkippingMovedOrDeletedFile(string fileId, string scanId);

    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Failed to reset processing state for file with ID {FileId} in scan {ScanId}"
    )]
    protected partial void LogResetProcessingFailed(string fileId, string scanId);

    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "The file information could not be serialized"
    )]
    protected partial void LogSerializationFailed();

    /// <summary>
    /// The exception is the last parameter and not in the template, so the generator attaches it to
    /// the log entry instead of formatting it into the message.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Failed to process file with ID {FileId} for on demand discovery in scan {ScanId}"
    )]
    protected partial void LogProcessingFileFailed(
        string fileId,
        string scanId,
        Exception ex
    );

    protected ObjectDiscoveryEventHandlerBase(
        IEventBusService eventBus,
        ILogger<TLogger> logger
    )
    {
        // _logger and Logger receive the same instance.
        _logger = logger;
        EventBus = eventBus;
        Logger = logger;
    }

    protected IEventBusService EventBus { get; }

    /// <summary>
    /// True when an applied remediation moved or deleted the object, so it is no longer where it was discovered.
    /// </summary>
    protected static bool HasAnyMoveOrDeleteRemediationApplied(FileDto file) =>
        file.ObjectRemediationActions.Any(a => a.ObjectActionState == ObjectActionState.Applied &&
            a.ObjectActionType is ObjectActionType.AllowedMoved or ObjectActionType.BlockedMoved or ObjectActionType.BlockedDelete
                or ObjectActionType.AllowedSanitizedMoved or ObjectActionType.AllowedSanitizedDeleted or ObjectActionType.AllowedDeleted
                or ObjectActionType.BlockedSanitizedMoved or ObjectActionType.BlockedSanitizedDeleted
                or ObjectActionType.DiscoveredMoved or ObjectActionType.DiscoveredDelete or ObjectActionType.SoftDelete or ObjectActionType.PackageDelete);
    protected ILogger<TLogger> Logger { get; }

    protected async Task SetDiscoveryAndScanStateToRunning(
        DiscoveryData discoveryData,
        string tenantId,
        CancellationToken cancellationToken = default
    )
    {
        // Checked before the scan is changed, so a cancelled call leaves discoveryData untouched
        // and publishes nothing.
        cancellationToken.ThrowIfCancellationRequested();
        // The in-memory scan is set to match the published event, so a later serialization of
        // discoveryData, as in PublishRequestDiscoveryEvent, carries the Running states.
        discoveryData.Scan.DiscoveryState = DiscoveryState.Running;
        discoveryData.Scan.ScanningState = ScanningState.Running;
        await EventBus.PublishUpdateScanRpcEvent(
            CreateUpdateScanEvent(
                discoveryData.Scan.Id,
                tenantId,
                DiscoveryState.Running,
                ScanningState.Running
            ),
            cancellationToken
        );
    }

    /// <summary>
    /// Unlike SetDiscoveryAndScanStateToRunning, this only publishes the update and changes no
    /// local DiscoveryData, so a caller holding a scan object must update it itself if it needs to
    /// match.
    /// </summary>
    protected async Task SetDiscoveryAndScanState(
        string scanId,
        string tenantId,
        DiscoveryState discoveryState,
        ScanningState scanningState,
        CancellationToken cancellationToken = default
    )
    {
        cancellationToken.ThrowIfCancellationRequested();
        await EventBus.PublishUpdateScanRpcEvent(
            CreateUpdateScanEvent(scanId, tenantId, discoveryState, scanningState),
            cancellationToken
        );
    }

    protected async Task PublishRequestDiscoveryEvent(
        DiscoveryData discoveryData,
        DiscoveryInformation discoveryInformation,
        MessagePriority messagePriority,
        string discoveryType,
        string tenantId,
        CancellationToken cancellationToken
    )
    {
        // A null result from JsonParser marks a part that could not be serialized; all four
        // results are checked together below.
        var scanJson = JsonParser<ScanDto>.Serialize(discoveryData.Scan);
        var storageJson = JsonParser<NewStorage>.Serialize(discoveryData.Storage);
        var accountJson = JsonParser<AccountDto>.Serialize(discoveryData.Account);
        var workflowJson = JsonParser<WorkflowDto>.Serialize(discoveryData.Workflow);
        // If any part is null, the failure is logged and the method returns normally without
        // publishing, so the caller gets no exception and no discovery request is sent.
        if (scanJson == null || storageJson == null || workflowJson == null || accountJson == null)
        {
            LogMetadataSerializationFailed(discoveryType);
            return;
        }

        var requestDiscoveryEvent = new RequestDiscoveryEvent
        {
            ScanMetadata = scanJson,
            AccountMetadata = accountJson,
            StorageMetadata = storageJson,
            WorkflowMetadata = workflowJson,
            DiscoveryInformation = discoveryInformation,
            MessagePriority = messagePriority,
            TenantId = tenantId,
        };

        await EventBus.PublishRequestDiscoveryEvent(requestDiscoveryEvent, cancellationToken);
    }

    /// <summary>
    /// States passed as null stay null in the UpdateScanDto; for example CreateUpdateScanEvent(id,
    /// tenant, DiscoveryState.Running) leaves ScanningState null. Every event is attributed to the
    /// System user with LogAudit false.
    /// </summary>
    protected UpdateScanEvent CreateUpdateScanEvent(
        string scanId,
        string tenantId,
        DiscoveryState? discoveryState = null,
        ScanningState? scanningState = null
    )
    {
        return new UpdateScanEvent
        {
            Scan = new UpdateScanDto
            {
                ScanId = scanId,
                DiscoveryState = discoveryState,
                ScanningState = scanningState,
                LogAudit = false,
            },
            UserInfo = new UserInfo { UserId = "System", UserName = "System" },
            TenantId = tenantId,
        };
    }

    /// <summary>
    /// Copies partition, type, protocol and passwords from the database-side information, always
    /// sets DiscoveryMode to Resume, and places fileMetadata in ObjectMetadata unchanged as
    /// already-serialized text.
    /// </summary>
    protected static ObjectDiscoveryInformation CreateObjectDiscoveryInformation(
        ObjectDatabaseDiscoveryInformation discoveryInformation,
        string fileMetadata
    ) =>
        new()
        {
            ScanPartition = discoveryInformation.ScanPartition,
            ObjectDiscoveryType = discoveryInformation.ObjectDiscoveryType,
            StorageProtocolType = discoveryInformation.StorageProtocolType,
            Passwords = discoveryInformation.Passwords,
            DiscoveryMode = DiscoveryMode.Resume,
            ObjectMetadata = fileMetadata,
        };
}
