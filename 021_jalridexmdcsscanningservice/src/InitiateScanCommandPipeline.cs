/*
 * Starts a scan for one file and reports the outcome. The file size is checked against the first
 * workflow rule through the mediator. The object's content is then fetched, and SISL-unwrapped
 * when the storage vendor is NFS SISL. Scan settings and a scan request are built from it and sent
 * through the mediator. Handle runs these steps in order and turns validation, content and scan
 * failures into response objects, while other unexpected exceptions are logged and rethrown as
 * ScanFailedException. The streaming start time is set on the file before validation, and after a
 * successful scan call the completion time and duration are written to the write-through file
 * cache.
 */
using System.Runtime.ExceptionServices;
using System.Text;

using Grpc.Core;
using MediatR;
using Serilog;

using jalridex.mdcs.common;
using jalridex.mdcs.scanning;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.downloader;
using jalridex.mdss.optel;
using jalridex.mdss.remediations;

namespace jalridex.mdcs.scanning.service;

public sealed class InitiateScanCommandPipeline(
  IMediator mediator,
  IGetObjectStreamService getObjectStreamService,
  IWriteThroughCachedProvider<FileDto> fileCachedProvider,
  ITraceService traceService,
  TimeProvider timeProvider) : IPipeline<InitiateScanCommandPipelineRequest, InitiateScanCommandResponse>
{
  private readonly IMediator _mediator = mediator;

  private readonly IGetObjectStreamService _getObjectStreamService = getObjectStreamService;

  private readonly IWriteThroughCachedProvider<FileDto> _fileCachedProvider = fileCachedProvider;

  private readonly ITraceService _traceService = traceService;

  private readonly TimeProvider _timeProvider = timeProvider;

  /// <summary>
  /// Expected failures come back as a response whose Result is not Success, so callers must check
  /// Result. Cancellation and the three exception types named in the catch filter pass through
  /// unlogged and unwrapped.
  /// </summary>
  public async Task<InitiateScanCommandResponse> Handle(InitiateScanCommandPipelineRequest request, CancellationToken cancellationToken)
  {
    cancellationToken.ThrowIfCancellationRequested();

    ScanningData scanningData = request.ScanningData;
    // These are built outside the try so the catch block can use their templates and values; an
    // exception thrown here is not wrapped in ScanFailedException.
    var objectLogData = scanningData.File.GetLogInfo();
    var scanLogData = scanningData.Scan.GetLogInfo();
    var storageLogData = scanningData.Storage.GetLogInfo();

    // The span is disposed when Handle exits, so it covers every return and thrown exception
    // below.
    using var tracer = _traceService.StartActiveSpan("InitiateScanCommandPipeline");
    try
    {
      // This is set before validation, so the stored duration spans validation, download, any
      // unwrapping and the scan call; for example, a start at 10:00:00.000 and completion at
      // 10:00:02.500 gives 2500 ms.
      scanningData.File.FileProcessingDetails.StreamingStartedTime = _timeProvider.GetUtcNow().UtcDateTime;
      //Validate file size
      var validateFileSizeResponse = await _mediator.Send(new ValidateFileSizeRequest
      {
        WorkflowRule = scanningData.Workflow.Rules.First(),
        ScanInstanceId = scanningData.ScanInstance.Id,
        FileSize = request.DownloadObjectInformation.Length,
        HasApiKey = scanningData.ScanInstance.ApiKey != null
      }, cancellationToken);
      // Only the first workflow rule is checked, and an empty rule list makes First() throw
      // InvalidOperationException, which the catch turns into ScanFailedException. A failed
      // validation returns its Result, Exception, message and key with no ScanRequest.
      if (validateFileSizeResponse.Result is not HandlerResponse.ResultType.Success)
      {
        var errorMessage = new StringBuilder();
        errorMessage
          .AppendLine($"{nameof(InitiateScanCommandPipeline)}: File Size Validation Failed.")
          .AppendLine($"File{objectLogData.Template}")
          .AppendLine($"Scan{scanLogData.Template}")
          .AppendLine($"Storage{storageLogData.Template}");
        // The data objects are spread in the same order as the three templates are appended, so
        // the positional placeholders line up.
        Log.Error(validateFileSizeResponse.Exception, errorMessage.ToString(), [.. objectLogData.DataObjects, .. scanLogData.DataObjects, .. storageLogData.DataObjects]);
        return new InitiateScanCommandResponse { Result = validateFileSizeResponse.Result, Exception = validateFileSizeResponse.Exception, ResponseMessage = validateFileSizeResponse.ResponseMessage, ResponseKey = validateFileSizeResponse.ResponseKey };
      }
      //Get byte stream
      var contentData = await GetObjectContentData(scanningData, request.DownloadObjectInformation, cancellationToken);
      // Content failures return FailedNoRetry with only the exception and are not logged here;
      // unwrap failures were already logged in GetObjectContentData.
      if (contentData.ObjectContentDataStatus is not ObjectContentDataStatus.Success)
      {
        return new InitiateScanCommandResponse { Result = HandlerResponse.ResultType.FailedNoRetry, Exception = contentData.Exception };
      }

      //Create scan request
      var scanSettings = CreateScanSettings(scanningData.ScanInstance);

      // The content data goes into the request as-is; Handle does not dispose it on any path.
      var scanRequest = CreateScanRequest(scanningData, contentData);

      var initiateScanCommandResponse = await _mediator.Send(new InitiateScanCommandRequest { ScanRequest = scanRequest, ScanSettings = scanSettings }, cancellationToken);
      if (initiateScanCommandResponse.Result is not HandlerResponse.ResultType.Success)
      {
        // The throttle key returns the same response shape as the generic failure below but skips
        // the error log.
        if (initiateScanCommandResponse.ResponseKey == "REST_API_MSG_SCAN_INSTANCE_THROTTLE_LIMIT_EXCEEDED")
        {
          return new InitiateScanCommandResponse { ScanRequest = scanRequest, Result = initiateScanCommandResponse.Result, Exception = initiateScanCommandResponse.Exception, ResponseMessage = initiateScanCommandResponse.ResponseMessage, ResponseKey = initiateScanCommandResponse.ResponseKey };
        }
        var errorMessage = new StringBuilder();
        errorMessage
          .AppendLine($"{nameof(InitiateScanCommandPipeline)}: Scan Exception.")
          .AppendLine($"File{objectLogData.Template}")
          .AppendLine($"Scan{scanLogData.Template}")
          .AppendLine($"Storage{storageLogData.Template}")
          .AppendLine($"Upload progress: {{uploadProgress}} Scan progress: {{scanningProgress}}");
        // The doubled braces leave literal {uploadProgress} and {scanningProgress} placeholders,
        // filled positionally by the two progress values appended after the data objects.
        Log.Error(initiateScanCommandResponse.Exception, errorMessage.ToString(), [.. objectLogData.DataObjects, .. scanLogData.DataObjects, .. storageLogData.DataObjects, scanningData.File.Progress.Upload, scanningData.File.Progress.Scan]);
        return new InitiateScanCommandResponse { ScanRequest = scanRequest, Result = initiateScanCommandResponse.Result, Exception = initiateScanCommandResponse.Exception, ResponseMessage = initiateScanCommandResponse.ResponseMessage, ResponseKey = initiateScanCommandResponse.ResponseKey };
      }

      // This is reached only after a successful scan call, so failure paths never record a
      // completion time or duration.
      await AddStreamingTimesToDb(scanningData.File, cancellationToken);
      return initiateScanCommandResponse;
    }
    catch (Exception ex) when (ex is not OperationCanceledException && ex is not DownloadObjectException && ex is not InternalDisposeException && ex is not UnavailableDisposeException)
    {
      var errorMessage = new StringBuilder();
      errorMessage
        .AppendLine($"{nameof(InitiateScanCommandPipeline)}: Scan Exception.")
        .AppendLine($"File{objectLogData.Template}")
        .AppendLine($"Scan{scanLogData.Template}")
        .AppendLine($"Storage{storageLogData.Template}");
      Log.Error(ex, errorMessage.ToString(), [.. objectLogData.DataObjects, .. scanLogData.DataObjects, .. storageLogData.DataObjects]);
      // The original exception is kept as the inner exception of the ScanFailedException.
      throw new ScanFailedException("Initiate scan failed", ex);
    }
  }

  /// <summary>
  /// Non-success content from storage is returned untouched, and only NfsSisl storage gets its
  /// content replaced by an unwrapped copy.
  /// </summary>
  private async Task<ContentData> GetObjectContentData(ScanningData scanningData, DownloadObjectInformation downloadObjectInformation, CancellationToken cancellationToken)
  {

    // Step 1: Get raw object stream from storage (download or stream)
    var objectContentData = await _getObjectStreamService.GetObjectStream(scanningData, downloadObjectInformation, cancellationToken);

    if (objectContentData.ObjectContentDataStatus is not ObjectContentDataStatus.Success)
    {
      return objectContentData;
    }

    // Step 2: Check if this is NFS + SISL and unwrap if needed
    if (scanningData.Storage.StorageType.VendorType == StorageVendorType.NfsSisl)
    {
      try
      {
        return await UnwrapNfsSislContent(objectContentData, scanningData.File.Name, cancellationToken);
      }
      catch (OperationCanceledException)
      {
        // Cancellation is passed on to the caller after releasing the original content.
        await objectContentData.DisposeAsync();
        // The original content is disposed before cancellation propagates, so the stream is
        // released even though no ContentData is returned.
        throw;
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Failed to unwrap content for file in scanning: {FileName}", scanningData.File.Name);
        // Dispose the original content on unwrap failure
        await objectContentData.DisposeAsync();
        // An unwrap failure, including the NotSupportedException for non-gRPC content, becomes
        // invalid content data, which Handle reports as FailedNoRetry instead of throwing.
        return AsyncStreamReaderContentData.GetInvalidAsyncEnumerableContentData(
          new ScanFailedException($"Failed to unwrap content for file in scanning {scanningData.File.Name}",
            new FailedToUnwrapFileException($"Failed to unwrap content for file in scanning {scanningData.File.Name}")));
      }
    }

    // Return the original content data for all other cases
    return objectContentData;
  }

  /// <summary>
  /// Unwraps NFS + SISL wrapped content. Supports AsyncStreamReader (gRPC) content only.
  /// </summary>
  private static async Task<ContentData> UnwrapNfsSislContent(ContentData wrappedContentData, string fileName, CancellationToken cancellationToken)
  {
    // Only AsyncStreamReaderContentData can be unwrapped; any other ContentData type throws
    // NotSupportedException.
    return wrappedContentData switch
    {
      AsyncStreamReaderContentData asyncContentData => await UnwrapAsyncStreamReaderContent(asyncContentData, fileName, cancellationToken),
      _ => throw new NotSupportedException($"Unsupported ContentData type for SISL unwrapping: {wrappedContentData.GetType().Name}")
    };
  }

  /// <summary>
  /// Unwraps content from gRPC AsyncStreamReader using temporary files.
  /// </summary>
  private static async Task<StreamContentData> UnwrapAsyncStreamReaderContent(AsyncStreamReaderContentData asyncContentData, string fileName, CancellationToken cancellationToken)
  {
    // Backslashes are converted so Path.GetFileName strips directories on any OS; for example
    // "dir\sub\a.txt" becomes "a.txt", where on Linux the unconverted name would be kept whole.
    var tempFileNamePart = Path.GetFileName(fileName.Replace('\\', '/'));
    // Each temp path gets its own GUID, so concurrent scans of files with the same name never
    // share a temp file.
    var tempWrappedFilePath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}_wrapped_{tempFileNamePart}");
    var tempUnwrappedFilePath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}_unwrapped_{tempFileNamePart}");

    try
    {
      // Step 1: Download wrapped content to temporary file
      await using (var tempWrappedFile = new FileStream(tempWrappedFilePath, FileMode.Create, FileAccess.Write))
      {
        // Chunks are written in arrival order. A chunk with IsSuccessful false aborts the
        // download, and the catch below deletes the temp files before rethrowing.
        await foreach (var chunk in asyncContentData.Content.ReadAllAsync(cancellationToken))
        {
          if (!chunk.IsSuccessful)
          {
            throw new InvalidOperationException($"Failed to read stream data: {chunk.ErrorMessage}");
          }

          await tempWrappedFile.WriteAsync(chunk.ByteBuffer.Memory, cancellationToken);
        }
      }

      // Dispose original stream since we've read all content
      await asyncContentData.DisposeAsync();

      // The size is read only after the write stream is disposed, so it reflects all flushed
      // bytes.
      var wrappedSize = new System.IO.FileInfo(tempWrappedFilePath).Length;

      // Step 2: Unwrap SISL content from temporary file
      await using (var wrappedFileStream = new FileStream(tempWrappedFilePath, FileMode.Open, FileAccess.Read))
      {
        await using (var unwrappedFileStream = new FileStream(tempUnwrappedFilePath, FileMode.Create, FileAccess.Write))
        {
          // The unwrapping stream reads from the wrapped file and is disposed before either file
          // stream closes.
          using (var unwrappedStream = SislEncryption.UnwrapsStream(wrappedFileStream))
          {
            await unwrappedStream.CopyToAsync(unwrappedFileStream, cancellationToken);
          }
        }
      }

      // The wrapped copy is no longer needed once the unwrapped file is complete; only the
      // unwrapped file remains on disk.
      File.Delete(tempWrappedFilePath);

      var unwrappedSize = new System.IO.FileInfo(tempUnwrappedFilePath).Length;
      Log.Information("SISL unwrapping completed for file {FileName}: wrapped {WrappedSize} bytes -> unwrapped {UnwrappedSize} bytes",
        fileName, wrappedSize, unwrappedSize);

      // Step 3: Create return stream - FileStream (auto-delete on close)
      var unwrappedStreamForReturn = new FileStream(tempUnwrappedFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose);

      // The returned stream was opened with DeleteOnClose, so the unwrapped temp file disappears
      // when the consumer disposes Content. Length is the unwrapped size measured above, not the
      // size from the download information.
      return new StreamContentData
      {
        Content = unwrappedStreamForReturn,
        Length = unwrappedSize,
        ObjectContentDataStatus = ObjectContentDataStatus.Success
      };
    }
    catch (Exception)
    {
      // Clean up temp files on error
      if (File.Exists(tempWrappedFilePath))
      {
        File.Delete(tempWrappedFilePath);
      }
      // Either temp file may or may not exist, depending on which step threw, so each is checked
      // before deleting.
      if (File.Exists(tempUnwrappedFilePath))
      {
        File.Delete(tempUnwrappedFilePath);
      }

      throw; // Re-throw to be handled by caller
    }
  }

  /// <summary>
  /// This records the completion time and duration on the in-memory file and then pushes all three
  /// values to the write-through cache. A failed cache write is only logged and does not change the
  /// scan result.
  /// </summary>
  private async Task AddStreamingTimesToDb(FileDto file, CancellationToken cancellationToken)
  {
    cancellationToken.ThrowIfCancellationRequested();
    file.FileProcessingDetails.StreamingCompletedTime = _timeProvider.GetUtcNow().UtcDateTime;
    // The cast truncates fractional milliseconds, so 2500.7 ms is stored as 2500.
    file.FileProcessingDetails.StreamingTimeSpanMs =
      (long)(file.FileProcessingDetails.StreamingCompletedTime - file.FileProcessingDetails.StreamingStartedTime).TotalMilliseconds;
    // The callback copies the start time as well, so the cached entry matches the in-memory file
    // even if it never received the start time.
    var result = await _fileCachedProvider.WriteToCache(file.Id, cachedFile =>
    {
      cachedFile.FileProcessingDetails.StreamingCompletedTime = file.FileProcessingDetails.StreamingCompletedTime;
      cachedFile.FileProcessingDetails.StreamingStartedTime = file.FileProcessingDetails.StreamingStartedTime;
      cachedFile.FileProcessingDetails.StreamingTimeSpanMs = file.FileProcessingDetails.StreamingTimeSpanMs;
    }, cancellationToken);
    if (!result)
    {
      Log.Error("Failed to update file with id: {Id} with the streaming times", file.Id);
    }
  }

  /// <summary>
  /// The scan instance's timeout is the only value placed in the settings.
  /// </summary>
  private static ScanSettings CreateScanSettings(ScanInstanceDto scanInstance)
  {
    return new ScanSettings { ScanTimeout = scanInstance.Timeout };
  }

  /// <summary>
  /// WorkflowRules is spread into a new collection, and LogDetails is computed again from the file
  /// rather than reused from Handle.
  /// </summary>
  private static ScanRequest CreateScanRequest(ScanningData scanningData, ContentData objectContentData)
  {
    return new ScanRequest
    {
      ScanUrl = scanningData.ScanInstance.Url,
      ApiKey = scanningData.ScanInstance.ApiKey,
      ContentData = objectContentData,
      UserAgent = scanningData.Workflow.UserAgent,
      Filename = scanningData.File.Name,
      WorkflowRules = [.. scanningData.Workflow.Rules],
      LogDetails = scanningData.File.GetLogInfo(),
      FileId = scanningData.File.Id,
      Passwords = scanningData.Passwords,
      IsCloudInstance = scanningData.ScanInstance.IsMdCloud(),
      StorageId = scanningData.Storage.Id,
      StorageName = scanningData.Storage.Name,
      StorageOrigin = scanningData.Storage.StorageType.VendorType.ToString(),
      ScanInstanceId = scanningData.ScanInstance.Id,
      ScanId = scanningData.Scan.Id,
      ScanInstanceType = scanningData.ScanInstance.ScanInstanceType
    };
  }
}
