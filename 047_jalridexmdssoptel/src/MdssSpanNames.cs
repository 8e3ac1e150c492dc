/*
 * Gathers span names and span attribute keys and values as public string constants, grouped in
 * regions, so every caller shares one spelling for each name. The class holds no state and runs no
 * code. Because the members are const, each value is copied into referencing assemblies at compile
 * time, so a changed string reaches those assemblies only after they are rebuilt.
 */
namespace jalridex.mdss.optel;

/// <summary>
/// Static and made only of constants, so it cannot be instantiated or changed at run time; nothing
/// here checks one value against another, so a new entry needs only a unique identifier.
/// </summary>
public static class MdssSpanNames
{
    #region AmazonS3DiscoveyService.cs
    /// <summary>
    /// For most constants in this class the string is the identifier with its SpanName suffix
    /// removed, e.g. AmazonDiscoveryServiceSpanName gives AmazonDiscoveryService; keeping that
    /// pattern lets a reader go from a span name to its constant and back.
    /// </summary>
    public const string AmazonDiscoveryServiceSpanName = "AmazonDiscoveryService";
    public const string AmazonRequestDiscoveryEventHandlerSpanName = "AmazonRequestDiscoveryEventHandler";
    public const string GetAmazonSdkStorageMessageSpanName = "GetAmazonSdkStorageMessage";
    /// <summary>
    /// This value is ScanStoppedEventHandler, while ScanStoppedEventSpanName further down is
    /// Scan_Stopped_Event; they are separate strings, so a search for one never matches the other.
    /// </summary>
    public const string ScanStoppedEventHandlerSpanName = "ScanStoppedEventHandler";
    #endregion

    #region DiscoveryService.cs
    /// <summary>
    /// The finished and failed cases come as Publish and Handle pairs with distinct strings;
    /// HandleFinished and HandleFailed below are shorter, separate values, not aliases of these.
    /// </summary>
    public const string PublishObjectDiscoveryFinishedEventSpanName = "PublishObjectDiscoveryFinishedEvent";
    public const string PublishObjectDiscoveryFailedEventSpanName = "PublishObjectDiscoveryFailedEvent";
    public const string HandleObjectDiscoveryFinishedSpanName = "HandleObjectDiscoveryFinished";
    public const string HandleObjectDiscoveryFailedSpanName = "HandleObjectDiscoveryFailed";
    public const string HandleDiscoveryRequestFinishedSpanName = "HandleDiscoveryRequestFinished";
    public const string CreateObjectInformationSpanName = "CreateObjectInformation";
    public const string GetObjectsRecursiveSpanName = "GetObjectsRecursive";
    public const string HandleFolderScanSpanName = "HandleFolderScan";
    public const string GetSingleObjectSpanName = "GetSingleObject";
    public const string HandleFailedSpanName = "HandleFailed";
    public const string DiscoveryEventHandlerSpanName = "DiscoveryEventHandler";
    public const string HandleFinishedSpanName = "HandleFinished";
    public const string LogDiscoveryStartedSpanName = "LogDiscoveryStarted";
    public const string UpdateExecutionIdSpanName = "UpdateExecutionId";
    public const string GetDiscoveryDataSpanName = "GetDiscoveryData";
    public const string SetDiscoveryAndScanStateToRunningSpanName = "SetDiscoveryAndScanStateToRunning";
    public const string PublishRequestDiscoveryEventSpanName = "PublishRequestDiscoveryEvent";
    public const string CreateObjectEntrySpanName = "CreateObjectEntry";
    public const string CreateFileVersionEntrySpanName = "CreateFileVersionEntry";
    public const string ClearObjectFailedPropertiesSpanName = "ClearObjectFailedProperties";
    public const string SetObjectEntryAsFailedSpanName = "SetObjectEntryAsFailed";
    public const string AddOrUpdateObjectIdentitySpanName = "AddOrUpdateObjectIdentity";
    public const string AddObjectIdentitySpanName = "AddObjectIdentity";
    public const string UpdateObjectIdentitySpanName = "UpdateObjectIdentity";
    /// <summary>
    /// GetScanInstance, GetNextAvailableScanInstance and the later
    /// PublishGetSingleScanInstanceEvent are three different strings, so each needs its own
    /// constant when matching spans by name.
    /// </summary>
    public const string GetScanInstanceSpanName = "GetScanInstance";
    public const string SetObjectToFailedStateSpanName = "SetObjectToFailedState";
    public const string PublishObjectReadyForScanEventSpanName = "PublishObjectReadyForScanEvent";
    public const string GetNextAvailableScanInstanceSpanName = "GetNextAvailableScanInstance";
    #endregion

    #region ScanService.cs
    /// <summary>
    /// The six TriggerRemediation names differ only in their leading word (Allowed, Blocked,
    /// Sanitized, Tagging, ScanFileVersions, DiscoveredFile), so that word alone tells their spans
    /// apart.
    /// </summary>
    public const string ScanEventHandlerSpanName = "ScanEventHandler";
    public const string PublishObjectScannedEventSpanName = "PublishObjectScannedEvent";
    public const string HandleInitResultSpanName = "HandleInitResult";
    public const string SetObjectToCancelledStateSpanName = "SetObjectToCancelledState";
    public const string UpdateObjectRemediationActionsSpanName = "UpdateObjectRemediationActions";
    public const string AllowedTriggerRemediationSpanName = "AllowedTriggerRemediation";
    public const string BlockedTriggerRemediationSpanName = "BlockedTriggerRemediation";
    public const string SanitizedTriggerRemediationSpanName = "SanitizedTriggerRemediation";
    public const string TaggingTriggerRemediationSpanName = "TaggingTriggerRemediation";
    public const string ScanFileVersionsTriggerRemediationSpanName = "ScanFileVersionsTriggerRemediation";
    public const string DiscoveredFileTriggerRemediationSpanName = "DiscoveredFileTriggerRemediation";
    #endregion

    #region RemediationService.cs
    /// <summary>
    /// Some Init names end in RemediationAction and others in RemediationActions; the strings keep
    /// that singular or plural ending exactly, so exact-match lookups must use the same form.
    /// </summary>
    public const string HandleObjectScannedEventSpanName = "HandleObjectScannedEvent";
    public const string InitializeObjectRemediationActionsSpanName = "InitializeObjectRemediationActions";
    public const string GetObjectRemediationActionSafeSpanName = "GetObjectRemediationActionSafe";
    public const string RemediationEventHandlerSpanName = "RemediationEventHandler";
    public const string TriggerRemediationActionSpanName = "TriggerRemediationAction";
    public const string InitRemediationDataSpanName = "InitRemediationData";
    public const string InitDeepCdrEncryptRemediationActionSpanName = "InitDeepCdrEncryptRemediationAction";
    public const string InitRevertEncryptionTriggeredRemediationActionSpanName = "InitRevertEncryptionTriggeredRemediationAction";
    public const string InitDeepCdrDeleteRemediationActionSpanName = "InitDeepCdrDeleteRemediationAction";
    public const string InitDeepCdrKeepRemediationActionSpanName = "InitDeepCdrKeepRemediationAction";
    public const string InitTaggingRemediationActionsSpanName = "InitTaggingRemediationActions";
    public const string InitCopySanitizedRemediationActionsSpanName = "InitCopySanitizedRemediationActions";
    public const string InitCopyBlockedRemediationActionsSpanName = "InitCopyBlockedRemediationActions";
    public const string InitCopyAllowedRemediationActionsSpanName = "InitCopyAllowedRemediationActions";
    public const string InitDeleteBlockedRemediationActionsSpanName = "InitDeleteBlockedRemediationActions";
    public const string InitMoveBlockedRemediationActionsSpanName = "InitMoveBlockedRemediationActions";
    public const string InitMoveAllowedRemediationActionsSpanName = "InitMoveAllowedRemediationActions";
    public const string InitMoveSanitizedObjectRemediationActionsSpanName = "InitMoveSanitizedObjectRemediationActions";
    public const string PublishRemediationActionStartEventSpanName = "PublishRemediationActionStartEvent";
    public const string ScheduleNextRemediationHandlerSpanName = "ScheduleNextRemediationHandler";
    public const string CanDoRemediationSpanName = "CanDoRemediation";
    #endregion

    #region RemoteStorageService.cs
    /// <summary>
    /// The two upload names differ only by Different or Same, so a new storage case would need its
    /// own constant here.
    /// </summary>
    public const string StartDifferentStorageUploadSpanName = "StartDifferentStorageUpload";
    public const string StartSameStorageUploadSpanName = "StartSameStorageUpload";
    #endregion

    #region ScanInstanceService.cs
    /// <summary>
    /// The only name in this region; its string is the identifier without the SpanName suffix.
    /// </summary>
    public const string TestScanInstanceEventHandlerSpanName = "TestScanInstanceEventHandler";
    #endregion

    #region SdkTaskProcessor.cs
    /// <summary>
    /// PublishDiscoveryRequestFinished here, HandleDiscoveryRequestFinished and
    /// SubscribeToDiscoveryRequestFinishedEvent are three distinct strings built on the same
    /// phrase.
    /// </summary>
    public const string PublishDiscoveryRequestFinishedSpanName = "PublishDiscoveryRequestFinished";
    public const string LogAlreadyProcessedObjectSpanName = "LogAlreadyProcessedObject";
    public const string IsFromPreviousExecutionSpanName = "IsFromPreviousExecution";
    #endregion

    #region DifferentStorageService.cs

    /// <summary>
    /// The blank line after the region marker has no effect; these four constants follow the
    /// identifier-minus-suffix rule like the rest.
    /// </summary>
    public const string DownloadInformationGenerationHandlerSpanName = "DownloadInformationGenerationHandler";
    public const string CleanupCacheSpanName = "CleanupCache";
    public const string RePublishStartDiscoveryEventSpanName = "RePublishStartDiscoveryEvent";
    public const string PublishGenerateDownloadObjectInformationRpcEventSpanName = "PublishGenerateDownloadObjectInformationRpcEvent";
    #endregion

    #region SubscriberService.cs
    /// <summary>
    /// The Subscribe names keep the Event ending inside the string, e.g.
    /// SubscribeToOnDemandDiscoveryEvent, unlike Handle names above, which end without it.
    /// </summary>
    public const string SubscribeToOnDemandDiscoveryEventSpanName = "SubscribeToOnDemandDiscoveryEvent";
    public const string SubscribeToOnDemandFilteredDiscoveryEventSpanName = "SubscribeToOnDemandFilteredDiscoveryEvent";
    public const string PublishScanCompletedEventSpanName = "PublishScanCompletedEvent";

    public const string SubscribeToStartDiscoveryEventSpanName = "SubscribeToStartDiscoveryEvent";
    public const string SubscribeToFolderDiscoveryEventSpanName = "SubscribeToFolderDiscoveryEvent";
    public const string SubscribeToWebHookDiscoveryObjectEventSpanName = "SubscribeToWebHookDiscoveryObjectEvent";
    public const string SubscribeToDiscoveryRequestFinishedEventSpanName = "SubscribeToDiscoveryRequestFinishedEvent";
    public const string SubscribeToObjectDiscoveryFinishedEventSpanName = "SubscribeToObjectDiscoveryFinishedEvent";
    public const string SubscribeToObjectDiscoveryFailedEventSpanName = "SubscribeToObjectDiscoveryFailedEvent";
    public const string SubscribeToDiscoveryCompletedEventSpanName = "SubscribeToDiscoveryCompletedEvent";
    public const string SubscribeToDownloadObjectInformationGenerationRpcEventSpanName = "SubscribeToDownloadObjectInformationGenerationRpcEvent";
    public const string SubscribeToScanStoppedEventSpanName = "SubscribeToScanStoppedEvent";

    /// <summary>
    /// Publish names in this region also keep their Event ending;
    /// PublishDownloadInformationGenerationRpcEvent differs from
    /// PublishGenerateDownloadObjectInformationRpcEvent above in word order and wording, so the two
    /// are not interchangeable.
    /// </summary>
    public const string GetExistingObjectIdentitySpanName = "GetExistingObjectIdentity";
    public const string PublishObjectGetScanInstanceResultEventSpanName = "PublishObjectGetScanInstanceResultEvent";
    public const string PublishDownloadInformationGenerationRpcEventSpanName = "PublishDownloadInformationGenerationRpcEvent";
    public const string PublishGetSingleWorkflowEventSpanName = "PublishGetSingleWorkflowEvent";
    public const string PublishGetSingleScanInstanceEventSpanName = "PublishGetSingleScanInstanceEvent";
    public const string PublishGenerateScanStatisticsEventSpanName = "PublishGenerateScanStatisticsEvent";
    public const string PublishTriggerStatisticsOrchestrationEventSpanName = "PublishTriggerStatisticsOrchestrationEvent";

    public const string SubscribeToObjectReadyForScanEventSpanName = "SubscribeToObjectReadyForScanEvent";
    public const string SubscribeToObjectGetScanInstanceResultEventSpanName = "SubscribeToObjectGetScanInstanceResultEvent";
    public const string SubscribeToTestScanInstanceEventSpanName = "SubscribeToTestScanInstanceEvent";

    /// <summary>
    /// Stands alone in its group, with the same identifier-minus-suffix pattern as the Publish
    /// names above.
    /// </summary>
    public const string PublishScanInstanceUnavailableEventSpanName = "PublishScanInstanceUnavailableEvent";

    /// <summary>
    /// From here to the end of the region the strings use underscores between words, e.g.
    /// Discovery_Type, unlike the PascalCase span names above; code comparing against them must use
    /// this exact case and separator.
    /// </summary>
    public const string DiscoveryTypeAttributeKey = "Discovery_Type";
    public const string FailTypeAttributeKey = "Fail_Type";
    /// <summary>
    /// These three failed-handler names share the ending _ObjectFailedDiscoveryHandler and differ
    /// only by the prefix Discovery, OnDemand or Rediscovery; their strings are not the identifier
    /// minus SpanName.
    /// </summary>
    public const string DiscoveryObjectFailedDiscoveryHandlerSpanName = "Discovery_ObjectFailedDiscoveryHandler";
    public const string OnDemandObjectFailedDiscoveryHandlerSpanName = "OnDemand_ObjectFailedDiscoveryHandler";
    public const string RediscoveryObjectFailedDiscoveryHandlerSpanName = "Rediscovery_ObjectFailedDiscoveryHandler";

    /// <summary>
    /// The finished-handler group has the same shape as the failed one, with a key and three names
    /// that differ only by prefix.
    /// </summary>
    public const string FinishedTypeAttributeKey = "Finished_Type";
    public const string DiscoveryObjectFinishedDiscoveryHandlerSpanName = "Discovery_ObjectFinishedDiscoveryHandler";
    public const string OnDemandObjectFinishedDiscoveryHandlerSpanName = "OnDemand_ObjectFinishedDiscoveryHandler";
    public const string RediscoveryObjectFinishedDiscoveryHandlerSpanName = "Rediscovery_ObjectFinishedDiscoveryHandler";

    /// <summary>
    /// Unlike the PascalCase span names above, the three event names after this key split every
    /// word with an underscore, e.g. Get_Scan_Instance_Result_Event.
    /// </summary>
    public const string EventTypeAttributeKey = "Event_Type";
    public const string GetScanInstanceResultEventSpanName = "Get_Scan_Instance_Result_Event";
    public const string ObjectReadyForScanEventSpanName = "Object_Ready_For_Scan_Event";
    public const string ScanStoppedEventSpanName = "Scan_Stopped_Event";

    /// <summary>
    /// These five constants are named as attribute values rather than keys or span names; their
    /// strings end differently, e.g. Folder_Discovery but Start_Discovery_Event.
    /// </summary>
    public const string FolderDiscoveryAttributeValue = "Folder_Discovery";
    public const string OnDemandDiscoveryAttributeValue = "OnDemand_Object_Discovery";
    public const string OnDemandFilteredDiscoveryAttributeValue = "OnDemand_Filtered_Discovery";
    public const string WebHookDiscoveryAttributeValue = "WebHook_Object_Discovery";
    public const string StartDiscoveryAttributeValue = "Start_Discovery_Event";
    #endregion

    #region MdcsFileAnalyzerService.cs
    /// <summary>
    /// These three lack the SpanName suffix, and their strings equal the identifier exactly, e.g.
    /// InitializeAllowedRemediations.
    /// </summary>
    public const string InitializeAllowedRemediations = "InitializeAllowedRemediations";
    public const string InitializeBlockedRemediations = "InitializeBlockedRemediations";
    public const string InitializeSanitizationRemediations = "InitializeSanitizationRemediations";
    /// <summary>
    /// The six Configure names differ only in the word before PendingRemediation, so that word
    /// alone tells their spans apart.
    /// </summary>
    public const string ConfigureScanFileVersionsPendingRemediationSpanName = "ConfigureScanFileVersionsPendingRemediation";
    public const string ConfigureAllowedPendingRemediationSpanName = "ConfigureAllowedPendingRemediation";
    public const string ConfigureBlockedPendingRemediationSpanName = "ConfigureBlockedPendingRemediation";
    public const string ConfigureSanitizedPendingRemediationSpanName = "ConfigureSanitizedPendingRemediation";
    public const string ConfigureTaggingPendingRemediationSpanName = "ConfigureTaggingPendingRemediation";
    public const string ConfigureDiscoveredPendingRemediationSpanName = "ConfigureDiscoveredPendingRemediation";
    #endregion

    #region ApplicationStartupTask.cs
    /// <summary>
    /// The only name in its region, with a string that is the identifier minus SpanName.
    /// </summary>
    public const string StartSpecificDiscoverySpanName = "StartSpecificDiscovery";
    #endregion

    #region EmailNotificationService.cs
    /// <summary>
    /// Both names here follow the identifier-minus-suffix rule.
    /// </summary>
    public const string SendEmailNotificationEventHandlerSpanName = "SendEmailNotificationEventHandler";
    public const string SendEmailsSpanName = "SendEmails";
    /// <summary>
    /// An attribute key with the underscore style of the keys above, Email_Notification_Type,
    /// placed beside the email span names rather than with the other keys.
    /// </summary>
    public const string EmailNotificationTypeAttributeKey = "Email_Notification_Type";
    #endregion
}
