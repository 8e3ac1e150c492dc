/*
 * Checks whether a scan server responds and whether a full scan through it succeeds. CoreTest
 * sends a GET to the apiversion path under the base URL. It turns any error into false and stores
 * a FailedToTestCoreException. CoreTestScan runs a scan through IScanFactory, first initiating it
 * and then fetching its result. CoreTestFactory holds both dependencies and creates either kind of
 * tester.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning
{
    internal sealed class CoreTest : ICoreTest
    {
        private readonly string _baseUrl;
        private readonly IRestClientFactory _restClientFactory;

        public CoreTest(IRestClientFactory restClientFactory, string baseUrl)
        {
            _restClientFactory = restClientFactory ?? throw new ArgumentNullException(nameof(restClientFactory));
            _baseUrl = baseUrl ?? throw new ArgumentNullException(nameof(baseUrl));
        }

        public async Task<bool> IsAliveAsync()
        {
            return await InternalTestAsync();
        }

        /// <summary>
        /// Set only when a check fails, wrapping the original exception. A later successful check
        /// does not clear it, so read it right after a false result.
        /// </summary>
        public Exception Exception { get; private set; }

        private async Task<bool> InternalTestAsync()
        {
            try
            {
                // A malformed base URL throws here, inside the try, so it is reported as a failed
                // test rather than escaping to the caller.
                var url = UriUtils.Combine(new Uri(_baseUrl), "apiversion");
                var client = _restClientFactory.GetHttpClient(EnvironmentVariable.MdCoreCertificateValidationType);
                var request = new RestRequest(HttpMethod.Get, url);

                var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead, (ProgressHandler)null).ConfigureAwait(false);
                // Any non-success status throws here, and the catch below turns that into false.
                response.EnsureSuccessStatusCode();

                return true;
            }
            catch (Exception e)
            {
                Exception = new FailedToTestCoreException("Failed to test server " + _baseUrl + " because of " + e.Message, e);
                return false;
            }
        }
    }

    public sealed class CoreTestFactory : ICoreTestFactory
    {
        private readonly IRestClientFactory _restClientFactory;
        private readonly IScanFactory _scanFactory;

        public CoreTestFactory(IRestClientFactory restClientFactory, IScanFactory scanFactory)
        {
            _restClientFactory = restClientFactory ?? throw new ArgumentNullException(nameof(restClientFactory));
            _scanFactory = scanFactory ?? throw new ArgumentNullException(nameof(scanFactory));
        }

        public ICoreTest Create(string baseUrl)
        {
            return new CoreTest(_restClientFactory, baseUrl);
        }

        public ICoreTestScan CreateScanTest()
        {
            return new CoreTestScan(_scanFactory);
        }
    }

    internal sealed class CoreTestScan : ICoreTestScan
    {
        private readonly IScanFactory _scanFactory;

        public CoreTestScan(IScanFactory scanFactory)
        {
            _scanFactory = scanFactory ?? throw new ArgumentNullException(nameof(scanFactory));
        }

        public async Task<bool> TestScanAsync(ScanRequest scanRequest, ScanSettings scanSettings, ProgressHandler progressHandler, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            var coreScan = _scanFactory.GetScan(scanRequest, scanSettings, progressHandler);
            // Initiation must finish first, because its result is what GetScanResult takes. Unlike
            // IsAliveAsync, exceptions from either call reach the caller.
            var initScanResult = await coreScan.InitiateScan(cancellationToken).ConfigureAwait(false);
            var scanResult = await coreScan.GetScanResult(initScanResult, cancellationToken).ConfigureAwait(false);

            // Comparing to false makes a null result count as failure: null?.IsFailed is null, and
            // null == false is false.
            return scanResult?.IsFailed == false;
        }
    }
}
