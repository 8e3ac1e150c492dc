/*
 * Creates a CoreScan for each scan request, sharing the one rest client factory given at
 * construction, which must not be null.
 */
using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning
{
    public sealed class ScanFactory : IScanFactory
    {
        private readonly IRestClientFactory _restClientFactory;

        public ScanFactory(IRestClientFactory restClientFactory)
        {
            _restClientFactory = restClientFactory ?? throw new System.ArgumentNullException(nameof(restClientFactory));
        }

        /// <summary>
        /// Returns a new instance on every call; no scan is cached or reused.
        /// </summary>
        public IScan GetScan(ScanRequest scanRequest, ScanSettings scanSettings, ProgressHandler progressHandler)
        {
            return new CoreScan(_restClientFactory, scanRequest, scanSettings, progressHandler);
        }
    }
}
