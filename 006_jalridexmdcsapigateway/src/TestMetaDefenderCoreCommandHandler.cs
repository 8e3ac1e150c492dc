/*
 * Checks that a core's URL, API key, workflow rule and user agent work by scanning a small
 * in-memory test file with them. The file's name and content are the same short constant. A scan
 * test from the factory runs it with a 100 ms progress pause and the request's timeout. A true
 * result gives Success and a rule exception gives FailedRuleNotFound. Anything else, including a
 * false result or any other exception, gives FailedSettingsInvalid.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.scanning;

namespace jalridex.mdcs.api.gateway
{
    public class TestMetaDefenderCoreCommandHandler : IRequestHandler<TestMetaDefenderCoreCommandRequest, TestMetaDefenderCoreCommandResponse>
    {
        private readonly ICoreTestFactory _coreTestFactory;
        private readonly IMetaDefenderCoreCommandResponseHelpersFactory _metaDefenderCoreServerDtoHelpersFactory;


        /// <summary>
        /// Serves both as the uploaded file name and, UTF-8 encoded, as the file's bytes.
        /// </summary>
        private const string FileNameAndContent = "mdcs.test";
        private const string LogMessage = "mdcs.test (test file)";


        public TestMetaDefenderCoreCommandHandler(ICoreTestFactory coreTestFactory,
            IMetaDefenderCoreCommandResponseHelpersFactory metaDefenderCoreServerDtoHelpersFactory)
        {
            _coreTestFactory = coreTestFactory ?? throw new ArgumentNullException(nameof(coreTestFactory));
            _metaDefenderCoreServerDtoHelpersFactory = metaDefenderCoreServerDtoHelpersFactory ?? throw new ArgumentNullException(nameof(metaDefenderCoreServerDtoHelpersFactory));
        }

        public async Task<TestMetaDefenderCoreCommandResponse> Handle(TestMetaDefenderCoreCommandRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var fileStream = new MemoryStream();

            try
            {
                await fileStream.WriteAsync(System.Text.Encoding.UTF8.GetBytes(FileNameAndContent), cancellationToken).ConfigureAwait(false);
                // The stream is rewound after writing so the scan reads the content from the
                // start; otherwise it would appear empty.
                fileStream.Position = 0;

                var scanReq = new ScanRequest(request.Url)
                {
                    WorkflowRule = request.WorkflowRule,
                    ApiKey = request.ApiKey,
                    UserAgent = request.UserAgent,
                    Content = fileStream,
                    ContentLength = fileStream.Length,
                    Filename = FileNameAndContent,
                    LogDetails = new TemplateLog(LogMessage)
                };

                var settings = new ScanSettings
                {
                    ScanProgressPauseMs = 100, ScanTimeout = request.Timeout ?? new TimeSpan(1,0,0)
                };
                var progressHandler = new ProgressHandler();

                try
                {
                    // A new scan test is created on each call. A false result falls through to
                    // FailedSettingsInvalid below.
                    var isSuccess = await _coreTestFactory.CreateScanTest().TestScanAsync(scanReq, settings, progressHandler, cancellationToken).ConfigureAwait(false);

                    if (isSuccess)
                    {
                        return _metaDefenderCoreServerDtoHelpersFactory.CreateTestMetaDefenderCoreCommandResponse().GetResult(TestMetaDefenderCoreCommandResponse.ResultType.Success);
                    }
                }
                catch (Exception ex)
                {
                    // Every exception is logged first. Only MetaDefenderCoreRuleException gets its
                    // own result; all others, cancellation included, fall through to
                    // FailedSettingsInvalid.
                    ServiceLogger.LogException(LoggerName.WebServices, "Failed to scan with these core settings", ex);

                    if (ex is MetaDefenderCoreRuleException)
                    {
                        return _metaDefenderCoreServerDtoHelpersFactory.CreateTestMetaDefenderCoreCommandResponse().GetResult(TestMetaDefenderCoreCommandResponse.ResultType.FailedRuleNotFound);
                    }
                }

                return _metaDefenderCoreServerDtoHelpersFactory.CreateTestMetaDefenderCoreCommandResponse().GetResult(TestMetaDefenderCoreCommandResponse.ResultType.FailedSettingsInvalid);
            }
            finally
            {
                // The stream is disposed on every exit path, including the early returns inside
                // the try.
                if (fileStream is not null)
                {
                    await fileStream.DisposeAsync();
                }
            }

        }
    }
}
