/*
 * Decides whether a scanned file qualifies for content sanitization and, when it does, downloads
 * the converted file from the configured server and hands it to the sanitizer to write at the
 * event's destination. The class overrides hooks of PostActionHandler: DoPostAction does the work,
 * RemediationUpdateDefinition describes what to persist, and PostActionType and the error-message
 * override identify the action. CanDoPostAction is the gate, and IsPostActionEnabled reads the
 * storage switch. Download and sanitizer failures are both turned into DeepCdrPostActionException
 * and then rethrown as PostActionException. The downloaded file is held in memory between the two
 * steps.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MongoDB.Driver;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.file.operations;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using FileModel = jalridex.mdcs.models.File;

namespace jalridex.mdcs.post.actions.service;

internal sealed class DeepCdrHandler : PostActionHandler, IDeepCdrHandler
{
    private readonly ISanitizer _sanitizer;
    private readonly IFileProvider _fileProvider;
    private readonly IRestClientFactory _restClientFactory;
    private readonly IPostActionCdrFileMappingHelper _postActionCdrFileMappingHelper;

    public DeepCdrHandler(
        IRestClientFactory restClientFactory,
        ISanitizer sanitizer,
        IFilePostActionLogService filePostActionLogService,
        IFileProvider fileProvider,
        IPostActionCdrFileMappingHelper postActionCdrFileMappingHelper,
        IPostActionRetryPolicy postActionRetryPolicy)
        : base(filePostActionLogService, fileProvider, postActionRetryPolicy)
    {
        _restClientFactory = restClientFactory ?? throw new ArgumentNullException(nameof(restClientFactory));
        _sanitizer = sanitizer ?? throw new ArgumentNullException(nameof(sanitizer));
        _fileProvider = fileProvider ?? throw new ArgumentException(nameof(fileProvider));
        _postActionCdrFileMappingHelper = postActionCdrFileMappingHelper ?? throw new ArgumentException(nameof(postActionCdrFileMappingHelper));
    }

    /// <summary>
    /// Reads the flag directly, so ScanConfig, PostActionsScanConfig and DeepCdrConfig must all be
    /// set on the storage.
    /// </summary>
    public bool IsPostActionEnabled(Storage storage)
    {
        return storage.ScanConfig.PostActionsScanConfig.DeepCdrConfig.IsDeepCdrPostActionEnabled;
    }

    /// <summary>
    /// The checks run in a fixed order and the first match returns false. A moved or deleted file
    /// is skipped without a log, and every other skip writes an info log. The result is true only
    /// when the mapping helper reports NoCdrMapping.
    /// </summary>
    public async Task<bool> CanDoPostAction(PostActionData postActionData,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (FileIsMovedOrDeleted(postActionData)) return false;

        if (SanitizationFailed(postActionData))
        {
            ServiceLogger.Log(LoggerName.DebugWindowsEvent,
                $"Skipped sanitization for  {postActionData.File.GetLogInfo()} because sanitization failed for this file",
                LogLevel.Info);
            return false;
        }

        // Empty files are skipped unless their extension is txt, compared in lower case. An empty
        // "notes.TXT" goes on to the next check, while an empty "a.docx" is skipped. A missing
        // extension yields null, which is not "txt", so that file is skipped too.
        if (postActionData.File.IsEmpty() &&
            PathHelper.GetExtensionWithoutDot(postActionData.File.Path)?.ToLower() != "txt")
        {
            ServiceLogger.Log(LoggerName.DebugWindowsEvent,
                $"Skipped sanitization for {postActionData.File.GetLogInfo()} because the file is empty.",
                LogLevel.Info);
            return false;
        }

        // The output name is the converted destination name from the scan result, so the check
        // also fails when there is no scan result.
        if (FileHasNoOutputFileNameDefined(postActionData.File))
        {
            ServiceLogger.Log(LoggerName.DebugWindowsEvent,
                $"Skipped sanitization for {postActionData.File.GetLogInfo()} because the output filename is empty.",
                LogLevel.Info);
            return false;
        }

        // Only the mapping type is used here, and the mapping itself is discarded.
        var (fileCdrMapping, _) = await _postActionCdrFileMappingHelper.GetFileCdrMappingMatch(postActionData.File)
            .ConfigureAwait(false);

        // Any mapping type other than NoCdrMapping is written to the log through its GetLogInfo,
        // and the file is skipped.
        if (fileCdrMapping == FileTypeEnum.NoCdrMapping) return true;
        ServiceLogger.Log(LoggerName.DebugWindowsEvent,
            $"Skipped sanitization for {postActionData.File.GetLogInfo()} because the file {fileCdrMapping.GetLogInfo()}",
            LogLevel.Info);
        return false;
    }

    /// <summary>
    /// Downloads the converted file, writes it through the sanitizer, and then logs using a freshly
    /// loaded record.
    /// </summary>
    protected override async Task DoPostAction(FileScannedEvent fileScannedEvent, PostActionData postActionData,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // await using keeps the in-memory stream alive until SanitizeFile finishes and
            // disposes it even if sanitization throws.
            await using var cdrFileContent = await GetSanitizedCdrFile(fileScannedEvent, postActionData.MetaDefenderCore, cancellationToken).ConfigureAwait(false);
            await SanitizeFile(fileScannedEvent, postActionData, cdrFileContent, cancellationToken).ConfigureAwait(false);
        }
        catch (DeepCdrPostActionException e)
        {
            // Only DeepCdrPostActionException is wrapped here. Cancellation and other exception
            // types pass through unchanged.
            throw new PostActionException("Deep CDR post action failed.", e);
        }

        // Loads the record again by Id. A missing record raises PostActionException even though
        // the sanitized file has already been written.
        var updatedFile = await GetUpdatedFileAfterPostActionApplied(postActionData).ConfigureAwait(false);
        ServiceLogger.Log(LoggerName.DebugWindowsEvent,
            $"File {updatedFile.GetLogInfo()} has been sanitized. The original file was {GetText(postActionData.Storage.ScanConfig.PostActionsScanConfig.DeepCdrConfig.DeepCdrOriginalFileHandlingType)}",
            LogLevel.Info);
    }

    protected override string GetPostActionExceptionErrorLogMessage(FileModel scannedFile)
    {
        return $"Sanitization of file {scannedFile.GetLogInfo()} failed";
    }

    protected override PostActionType PostActionType => PostActionType.DeepCdr;

    /// <summary>
    /// Sets the values on postActionData.File.Remediation in place before building the update, so
    /// the in-memory file matches what is stored. IsDeleted becomes true only for the Delete
    /// handling type, and Keep or Encrypt leave it false.
    /// </summary>
    protected override UpdateDefinition<FileModel> RemediationUpdateDefinition(PostActionData postActionData)
    {
        postActionData.File.Remediation.IsDeleted =
            IsCdrHandlingTypeDelete(postActionData.Storage.ScanConfig.PostActionsScanConfig.DeepCdrConfig
                .DeepCdrOriginalFileHandlingType);
        postActionData.File.Remediation.DeepCdr.IsSanitized = true;
        postActionData.File.Remediation.DeepCdr.DeepCdrOriginalFileHandlingType =
            postActionData.Storage.ScanConfig.PostActionsScanConfig.DeepCdrConfig.DeepCdrOriginalFileHandlingType;

        return FileUpdateDefinitions.ConfigureDeepCdrHandlerRemediationUpdateDefinition(
            postActionData.File.Remediation);
    }

    private async Task<FileModel> GetUpdatedFileAfterPostActionApplied(PostActionData postActionData)
    {
        return await _fileProvider.GetById(postActionData.File.Id).ConfigureAwait(false) ??
               throw new
                   PostActionException($"Failed to get updated file after DeepCDR applied because file {postActionData.File.GetLogInfo()} is missing.");
    }

    private static bool FileHasNoOutputFileNameDefined(FileModel file)
    {
        var scanResult = file.ScanResult;
        return scanResult == null || scanResult.GetConvertedDestinationFileName().IsNullOrWhiteSpace();
    }

    private static bool IsCdrHandlingTypeDelete(DeepCdrOriginalFileHandlingType handlingType) =>
        handlingType is DeepCdrOriginalFileHandlingType.Delete;

    /// <summary>
    /// The URL joins the server Url, "file/converted" and the event's ScanDataId. The event's
    /// session cookie is attached to that URL for this request only.
    /// </summary>
    private async Task<Stream> GetSanitizedCdrFile(FileScannedEvent fileScannedEvent, MetaDefenderCore metaDefenderCore,
        CancellationToken cancellationToken)
    {
        var coreUri = new Uri(metaDefenderCore.Url);
        var sanitizedFileUri =
            UriUtils.Combine(coreUri, "file/converted", fileScannedEvent.ScanDataId);

        var restClient = _restClientFactory.GetHttpClient(EnvironmentVariable.MdCoreCertificateValidationType);
        restClient.SetCookies(sanitizedFileUri, fileScannedEvent.CoreSessionCookie);

        var request = new RestRequest(HttpMethod.Get, sanitizedFileUri);
        // The apikey header is sent only when a key is configured, and otherwise the request
        // relies on the cookie alone.
        if (!string.IsNullOrEmpty(metaDefenderCore.ApiKey))
        {
            request.Headers.Add("apikey", metaDefenderCore.ApiKey);
        }

        try
        {
            // The body is read into memory before the response is disposed, so the returned stream
            // still holds the sanitized file when the caller reads it.
            using var responseMessage = await restClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, null, cancellationToken)
                .ConfigureAwait(false);

            // A non-success status or missing content becomes DeepCdrPostActionException, and the
            // status code is kept in the message.
            if (!responseMessage.IsSuccessStatusCode || responseMessage.Content == null)
            {
                var errorMessage =
                    $"Cannot retrieve sanitized file.\nStatusCode: {responseMessage.StatusCode} \nNo Content.";
                throw new DeepCdrPostActionException(errorMessage);
            }

            return new MemoryStream(await responseMessage.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false));
        }
        catch (HttpRequestException e)
        {
            // Only transport errors are wrapped with the URL. Cancellation and other exceptions
            // propagate as they are.
            throw new DeepCdrPostActionException($"Unable to download sanitized file using URL {sanitizedFileUri}", e);
        }
        finally
        {
            // Runs on every exit path, so the session cookie does not stay on the client returned
            // by the factory.
            restClient.ClearCookies(sanitizedFileUri);
        }
    }

    /// <summary>
    /// Turns SanitizationException into DeepCdrPostActionException, and DoPostAction then wraps
    /// that again as PostActionException.
    /// </summary>
    private async Task SanitizeFile(FileScannedEvent fileScannedEvent, PostActionData postActionData,
        Stream cdrFileContent, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            await _sanitizer.SanitizeFile(postActionData, fileScannedEvent.CdrConvertedDestination,
                cdrFileContent, cancellationToken).ConfigureAwait(false);
        }
        catch (SanitizationException e)
        {
            throw new DeepCdrPostActionException("Failed to sanitize file", e);
        }
    }

    /// <summary>
    /// Supplies the end of the completion log sentence. An unknown handling type throws here, after
    /// the sanitized file has already been written.
    /// </summary>
    private static string GetText(DeepCdrOriginalFileHandlingType type)
    {
        return type switch
        {
            DeepCdrOriginalFileHandlingType.Keep => "kept.",
            DeepCdrOriginalFileHandlingType.Encrypt => "encrypted.",
            DeepCdrOriginalFileHandlingType.Delete => "deleted.",
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };
    }
}
