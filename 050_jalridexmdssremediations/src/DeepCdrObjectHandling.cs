/*
 * Decides what happens to an original object once its Deep CDR sanitized copy exists: keep it,
 * delete it, or replace it with an encrypted copy. Each handling takes its storage, account and
 * object from DeepCdrHandlingData, and a factory picks the class from DeepCdrObjectHandlingType.
 * Storage failures come back as an Error result carrying the exception, while cancellation still
 * escapes as an exception.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations;

/// <summary>
/// What happens to the original once its Deep CDR sanitized copy is in place.
/// </summary>
public enum DeepCdrObjectHandlingType
{
    Keep,
    Encrypt,
    Delete,
}

public interface IDeepCdrObjectHandlingFactory
{
    IDeepCdrObjectHandling Create(DeepCdrObjectHandlingType deepCdrHandlingType, DeepCdrHandlingData deepCdrObjectHandlingData);
}

/// <summary>
/// Leaves the original where it is.
/// </summary>
public sealed class KeepDeepCdrObjectHandling(DeepCdrHandlingData data) : IDeepCdrObjectHandling
{
    public Task<DeepCdrObjectHandlingResult> Execute(CancellationToken cancellationToken = default)
    {
        // Nothing is touched; only a cancelled token changes the outcome, by throwing.
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(new DeepCdrObjectHandlingResult { RemediationResult = RemediationResult.Success });
    }
}

/// <summary>
/// Deletes the original from its storage.
/// </summary>
public sealed class DeleteDeepCdrObjectHandling(IObjectOperationsService objectOperationsService, DeepCdrHandlingData data) : IDeepCdrObjectHandling
{
    public async Task<DeepCdrObjectHandlingResult> Execute(CancellationToken cancellationToken = default)
    {
        try
        {
            await objectOperationsService.Delete(data.CurrentStorage, data.CurrentAccount, data.ObjectMessage, cancellationToken).ConfigureAwait(false);
            return new DeepCdrObjectHandlingResult { RemediationResult = RemediationResult.Success };
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            return new DeepCdrObjectHandlingResult { RemediationResult = RemediationResult.Error, Exception = e };
        }
    }
}

/// <summary>
/// Replaces the original by an AES-encrypted copy named "{name}_encrypted{extension}" in the same folder.
/// </summary>
public sealed class EncryptDeepCdrObjectHandling(IObjectOperationsService objectOperationsService, IObjectInformationBuilder objectInformationBuilder,
    IManagedAesFactory managedAesFactory, IFileApi fileApi, DeepCdrHandlingData data) : IDeepCdrObjectHandling
{
    public const string EncryptedSuffix = "_encrypted";

    /// <summary>
    /// "report.pdf" becomes "report_encrypted.pdf", "a.tar.gz" becomes "a.tar_encrypted.gz", and a
    /// name with no extension just gets the suffix.
    /// </summary>
    public static string GetEncryptedObjectName(string objectName) =>
        Path.GetFileNameWithoutExtension(objectName) + EncryptedSuffix + Path.GetExtension(objectName);

    public async Task<DeepCdrObjectHandlingResult> Execute(CancellationToken cancellationToken = default)
    {
        var original = data.ObjectMessage;
        // The encrypted bytes are staged in a temp file and then read back for upload, so the
        // source stream is fully consumed before the upload starts.
        var tempPath = fileApi.CreateTempFile();
        // EncryptStream fills this in; it stays null if the download fails first, hence the null
        // check in finally.
        Action cleanup = null;
        try
        {
            var download = await objectInformationBuilder.CreateSdkDownloadObjectInformation(original.Path, data.CurrentStorage, data.CurrentAccount, cancellationToken).ConfigureAwait(false);
            // The three streams are disposed when the block ends, which closes the temp file
            // before it is reopened for reading.
            await using (var source = await objectOperationsService.GetStream(download, original.Name, data.CurrentStorage.Id, cancellationToken).ConfigureAwait(false))
            await using (var encrypted = managedAesFactory.CreateManagedAes().EncryptStream(source, out cleanup))
            await using (var temp = fileApi.CreateFileStream(tempPath, FileMode.Create, FileAccess.Write))
            {
                await encrypted.CopyToAsync(temp, cancellationToken).ConfigureAwait(false);
            }

            await using (var upload = fileApi.CreateFileStream(tempPath, FileMode.Open, FileAccess.Read))
            {
                // The target keeps the original's location and only gets the new name.
                var target = original.WithName(GetEncryptedObjectName(original.Name));
                await objectOperationsService.Upload(objectInformationBuilder.CreateUploadObjectInformation(data.CurrentStorage, data.CurrentAccount, upload, target.Path), cancellationToken).ConfigureAwait(false);
            }

            // The original is deleted only after the encrypted copy is uploaded, so any earlier
            // failure leaves it in place.
            await objectOperationsService.Delete(data.CurrentStorage, data.CurrentAccount, original, cancellationToken).ConfigureAwait(false);
            return new DeepCdrObjectHandlingResult { RemediationResult = RemediationResult.Success };
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            return new DeepCdrObjectHandlingResult { RemediationResult = RemediationResult.Error, Exception = e };
        }
        finally
        {
            // Runs on success, error and cancellation alike, releasing the encryption resources
            // and removing the temp file.
            cleanup?.Invoke();
            fileApi.SafeDelete(tempPath);
        }
    }
}
