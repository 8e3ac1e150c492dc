/*
 * Subscribes to triggered-action start events and answers each with a completed event, whatever
 * happened. For a revert-encryption action it downloads the encrypted copy of the object, decrypts
 * it fully into a temporary file, uploads that file to the original path and only then deletes the
 * encrypted copy. Download and decryption failures come back as Error results that carry a
 * RevertEncryptedObjectException. The event handler catches every other failure, including an
 * unknown action, then logs it and reports it as Error.
 */
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdss.remediations;

/// <summary>
/// Runs triggered actions on one object: reverting an encrypted original puts the decrypted object
/// back under its own name and removes the encrypted copy.
/// </summary>
public sealed class TriggeredActionsService(IEventBusService eventBusService, IObjectOperationsService objectOperationsService,
    IObjectInformationBuilder objectInformationBuilder, IManagedAesFactory managedAesFactory, IFileApi fileApi) : ITriggeredActionsService
{
    public Task OnStarted(CancellationToken cancellationToken = default) =>
        eventBusService.SubscribeToTriggeredActionStartEvent(Handle, cancellationToken);

    private async Task Handle(TriggeredActionStartEvent startEvent, CancellationToken cancellationToken)
    {
        TriggeredActionResult result;
        try
        {
            // Deserialization, the account lookup and the action itself all sit inside the try, so
            // a failure in any of them still leads to a completed event.
            var (objectMessage, storageMessage) = DeserializerDataHelper.DeserializeMessages<ObjectMessage, StorageMessage>(startEvent.ObjectMetadata, startEvent.StorageMetadata);
            var account = await eventBusService.GetAccount(storageMessage.AccountId, startEvent.TenantId, cancellationToken).ConfigureAwait(false);
            result = startEvent.Action switch
            {
                ObjectTriggeredActionType.RevertEncryption => await RevertEncryption(objectMessage, storageMessage, account, cancellationToken).ConfigureAwait(false),
                _ => throw new ArgumentOutOfRangeException(nameof(startEvent.Action))
            };
        }
        catch (OperationCanceledException e)
        {
            // Cancellation is reported as Cancelled and is not logged.
            result = new TriggeredActionResult { RemediationResult = RemediationResult.Cancelled, Exception = e };
        }
        catch (Exception e)
        {
            Log.Error(e, "Triggered action {action} failed for object {objectId}", startEvent.Action, startEvent.ObjectId);
            result = new TriggeredActionResult { RemediationResult = RemediationResult.Error, Exception = e };
        }

        // CancellationToken.None lets the completed event go out even after the handling token was
        // cancelled.
        await eventBusService.PublishTriggeredActionCompletedEvent(new TriggeredActionCompletedEvent
        {
            TenantId = startEvent.TenantId,
            ObjectId = startEvent.ObjectId,
            Action = startEvent.Action,
            Metadata = startEvent.RemediationMetadata,
            RetryCount = startEvent.RetryCount,
            RemediationError = result.Exception.ToRemediationError(),
            Result = result.RemediationResult
        }, CancellationToken.None).ConfigureAwait(false);
    }

    private async Task<TriggeredActionResult> RevertEncryption(ObjectMessage objectMessage, StorageMessage storage, AccountMessage account, CancellationToken cancellationToken)
    {
        // The encrypted copy is addressed by the name that EncryptDeepCdrObjectHandling derives
        // from the original name.
        var encrypted = objectMessage.WithName(EncryptDeepCdrObjectHandling.GetEncryptedObjectName(objectMessage.Name));
        var tempPath = fileApi.CreateTempFile();
        // DecryptStream hands back a cleanup action through its out parameter; it stays null if
        // the code never reaches decryption, for example when the download fails, hence the null
        // check in finally.
        Action cleanup = null;
        try
        {
            Stream source;
            try
            {
                var download = await objectInformationBuilder.CreateSdkDownloadObjectInformation(encrypted.Path, storage, account, cancellationToken).ConfigureAwait(false);
                source = await objectOperationsService.GetStream(download, encrypted.Name, storage.Id, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // Any download failure other than cancellation is treated as the encrypted copy
                // being missing.
                return new TriggeredActionResult { RemediationResult = RemediationResult.Error, Exception = new RevertEncryptedObjectException(RevertEncryptedObjectResult.ObjectMissing) };
            }

            await using (source)
            await using (var temp = fileApi.CreateFileStream(tempPath, FileMode.Create, FileAccess.Write))
            {
                try
                {
                    // The whole decrypted content is written to the temporary file before any
                    // upload, so a decryption error is found while the stored objects are still
                    // unchanged.
                    await managedAesFactory.CreateManagedAes().DecryptStream(source, out cleanup).CopyToAsync(temp, cancellationToken).ConfigureAwait(false);
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    return new TriggeredActionResult { RemediationResult = RemediationResult.Error, Exception = new RevertEncryptedObjectException(RevertEncryptedObjectResult.FailedToDecrypt) };
                }
            }

            await using (var upload = fileApi.CreateFileStream(tempPath, FileMode.Open, FileAccess.Read))
            {
                await objectOperationsService.Upload(objectInformationBuilder.CreateUploadObjectInformation(storage, account, upload, objectMessage.Path), cancellationToken).ConfigureAwait(false);
            }
            // The encrypted copy is deleted only after the upload succeeded, so a failed upload
            // keeps it.
            await objectOperationsService.Delete(storage, account, encrypted, cancellationToken).ConfigureAwait(false);
            return new TriggeredActionResult { RemediationResult = RemediationResult.Success };
        }
        finally
        {
            // Runs on every exit, including the early error returns, so the cleanup action runs
            // and the temporary file is removed.
            cleanup?.Invoke();
            fileApi.SafeDelete(tempPath);
        }
    }
}
