/*
 * Runs a test scan against a scanning instance described by the incoming event. It builds a small
 * in-memory file and sends two MediatR requests in order: an initiate-scan command, then a results
 * query that needs the initiation result. A non-OK handler response or a thrown exception, other
 * than cancellation, becomes a FAIL response carrying the message, key and exception. Only a
 * successful results query yields OK.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.downloader;
using Serilog;

namespace jalridex.mdcs.scanning.service;

/// <summary>
///     Validate scanning instance pipeline
/// </summary>
/// <param name="mediator"></param>
public sealed class TestScanInstanceCommandPipeline(IMediator mediator) : IPipeline<TestScanInstanceCommandPipelineRequest, TestScanInstanceCommandPipelineResponse>
{
    /// <summary>
    /// One string serves as the file name, the file content and the log argument, so the test file
    /// is these 9 characters encoded as 9 UTF-8 bytes.
    /// </summary>
    private const string FileNameAndContent = "mdss.test";

    /// <summary>
    ///     Handle
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<TestScanInstanceCommandPipelineResponse> Handle(
        TestScanInstanceCommandPipelineRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var command = request.TestScanInstanceEvent;
        // The stream is disposed when Handle returns, after both awaited mediator calls, so the
        // handlers must finish reading it before then.
        await using Stream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(FileNameAndContent));

        try
        {
            // Length is read from the stream before it is handed over, so for the test file it is
            // 9.
            var content = new StreamContentData
            {
                Content = stream,
                Length = stream.Length,
                ObjectContentDataStatus = ObjectContentDataStatus.READY,
            };

            // Rules are copied into a new list, and a fresh version 7 GUID gives each test run its
            // own file id.
            ScanRequest scanRequest = new()
            {
                ScanUrl = command.Url,
                WorkflowRules = command.Rules.ToList(),
                ApiKey = command.ApiKey,
                UserAgent = command.UserAgent,
                ContentData = content,
                Filename = FileNameAndContent,
                LogDetails = new TemplateLog("Test file {testFile}", FileNameAndContent),
                FileId = Guid.CreateVersion7().ToString(),
                IsCloudInstance = command.IsCloudInstance,
            };

            ScanSettings scanSettings = new()
            {
                ScanTimeout = command.Timeout
            };

            // Initiation must succeed first, because the results query needs its InitScanResult.
            var initResponse = await mediator.Send(
                new InitiateScanCommandRequest { ScanRequest = scanRequest, ScanSettings = scanSettings },
                cancellationToken);

            if (initResponse.Result != HandlerResponse.ResultType.OK)
            {
                Log.Error(initResponse.Exception, "Failed to initiate scan with these settings");
                return new TestScanInstanceCommandPipelineResponse
                {
                    Result = HandlerResponse.ResultType.FAIL,
                    ResponseMessage = initResponse.ResponseMessage,
                    ResponseKey = initResponse.ResponseKey,
                    Exception = initResponse.Exception
                };
            }
            
            // The same request and settings are sent again with the initiation result, tying the
            // query to the scan started above.
            var resultResponse = await mediator.Send(
                new GetScanResultsQueryRequest { ScanRequest = scanRequest, ScanSettings = scanSettings, InitScanResult = initResponse.InitScanResult },
                cancellationToken);

            if (resultResponse.Result == HandlerResponse.ResultType.OK)
            {
                return new TestScanInstanceCommandPipelineResponse
                {
                    Result = HandlerResponse.ResultType.OK
                };
            }
            
            // Any result other than OK ends up here.
            Log.Error(resultResponse.Exception, "Failed to get scan results with these settings");
            return new TestScanInstanceCommandPipelineResponse
            {
                Result = HandlerResponse.ResultType.FAIL,
                ResponseMessage = resultResponse.ResponseMessage,
                ResponseKey = resultResponse.ResponseKey,
                Exception = resultResponse.Exception
            };
        }
        catch (Exception ex) when(ex is not OperationCanceledException)
        {
            // The exception filter lets cancellation propagate to the caller, while any other
            // exception becomes a FAIL with a generic message and key.
            Log.Error(ex, "Failed to scan with these settings");
            return new TestScanInstanceCommandPipelineResponse
            {
                Result = HandlerResponse.ResultType.FAIL,
                ResponseMessage = "An error occurred",
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                Exception = ex
            };
        }
    }
}
