/*
 * Downloads an object whose size is not known ahead, writes it to a temp file, and hands back a
 * stream over that file with its measured length. Handle creates the temp path, and
 * DownloadObjectAsync fetches the content through the object downloader and copies it to disk.
 * Handle then reopens the file, records the length on the scanning data and returns valid content.
 * Any failure is logged and returned as invalid content, and the temp file is deleted unless a
 * stream was handed out.
 */
using jalridex.mdcs.common;
using jalridex.mdss.downloader;
using Serilog;

namespace jalridex.mdcs.scanning.service
{
    internal sealed class RestNoSizeDownloadHandler : IDownloadHandler
    {
        private readonly IObjectDownloader _objectDownloader;
        private readonly IFileApi _fileApi;
        private readonly TimeProvider _timeProvider;
        public RestNoSizeDownloadHandler(IObjectDownloader objectDownloader, IFileApi fileApi, TimeProvider timeProvider)
        {
            _objectDownloader = objectDownloader;
            _fileApi = fileApi;
            _timeProvider = timeProvider;
        }

        public async Task<ContentData> Handle(ScanningData scanningData, DownloadObjectInformation downloadObjectInformation, CancellationToken cancellationToken)
        {
            // Cancellation before this point throws. Once inside the try, an
            // OperationCanceledException is caught by the general handler and returned as invalid
            // content.
            cancellationToken.ThrowIfCancellationRequested();

            // The caller must pass the no-size subtype. This cast sits outside the try, so a wrong
            // type throws InvalidCastException to the caller.
            var downloadObject = (RestNoSizeDownloadObjectInformation)downloadObjectInformation;
            string? outputFilePath = null;
            var fileSuccessfullyProcessed = false;

            try
            {
                // The file name is prefixed with the current UTC ticks. For example, ticks
                // 638400000000000000 and report.pdf give 638400000000000000_report.pdf, so names
                // differ whenever the timestamps differ.
                outputFilePath = _fileApi.CreateTempFileWithName(_timeProvider.GetUtcNow().Ticks + "_" + downloadObject.FileName);

                //Step 1: Download the file
                await DownloadObjectAsync(downloadObject.DownloadEndpoint.AbsoluteUri, outputFilePath, downloadObject.Headers, cancellationToken);

                //Step 2: Open file stream
                var fileStream = _fileApi.CreateRemovableFileStream(outputFilePath, FileMode.Open, FileAccess.ReadWrite);
                Log.Information("Downloaded file: {OutputFilePath} with length: {Length} returning output stream", outputFilePath, fileStream.Length);

                // The size is only known after the download, so it is written back onto the
                // scanning data from the file's length.
                scanningData.File.Size = fileStream.Length;
                // This is set only after the stream exists, so the finally block keeps the file
                // that the returned stream reads from.
                fileSuccessfullyProcessed = true;
                return new StreamContentData()
                {
                    Content = fileStream,
                    Length = fileStream.Length,
                    ObjectContentDataStatus = ObjectContentDataStatus.Valid
                };
            }
            catch (DownloadObjectException e)
            {
                Log.Error(e, "Failed to download file from URL: {Url}", downloadObject.DownloadEndpoint);
                return StreamContentData.GetInvalidStreamContentData(e);
            }
            catch (IOException ioEx)
            {
                Log.Error(ioEx, "File system error while downloading or processing the file: {File}", outputFilePath);
                return StreamContentData.GetInvalidStreamContentData(ioEx);
            }
            catch (UnauthorizedAccessException uaEx)
            {
                Log.Error(uaEx, "Unauthorized access error during file creation or deletion");
                return StreamContentData.GetInvalidStreamContentData(uaEx);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An unexpected error occurred during the download process.");
                return StreamContentData.GetInvalidStreamContentData(ex);
            }
            finally
            {
                // This runs on every exit path. After a failure it removes the temp file, which
                // may be empty or partly written, and a failed delete is only logged.
                if (!fileSuccessfullyProcessed && !string.IsNullOrWhiteSpace(outputFilePath))
                {
                    if (_fileApi.SafeDelete(outputFilePath))
                    {
                        Log.Debug("Temporary file deleted: {FileName}", outputFilePath);
                    }
                    else
                    {
                        Log.Error("Failed to delete the temporary file: {FileName}", outputFilePath);
                    }
                }
            }
        }

        private async Task DownloadObjectAsync(string url, string fileName, IDictionary<string, string> authorizationHeader, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var restDownloadObjectInformation = new RestDownloadObjectInformation
            {
                DownloadEndpoint = new Uri(url),
                Headers = authorizationHeader,
                Protocol = DownloadProtocol.Rest,
                Length = 0
            };

            var downloadObjectResult = await _objectDownloader.DownloadObject(restDownloadObjectInformation, cancellationToken);
            // Any status other than Valid becomes a DownloadObjectException, which Handle catches
            // and turns into invalid content.
            if (downloadObjectResult.ObjectContentDataStatus != ObjectContentDataStatus.Valid)
            {
                throw new DownloadObjectException($"Failed to download file from {url}, invalid content data.");
            }

            // Both usings dispose at method end, closing and flushing the file before Handle
            // reopens it for reading.
            await using var outputFileStream = File.Create(fileName);
            using var httpContent = downloadObjectResult.ToHttpContent();
            await httpContent.CopyToAsync(outputFileStream, cancellationToken);
        }
    }
}
