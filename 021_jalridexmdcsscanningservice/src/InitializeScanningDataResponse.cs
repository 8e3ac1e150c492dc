/*
 * Handler response that carries the assembled ScanningData on success.
 */
using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning.service
{
    public sealed class InitializeScanningDataResponse : HandlerResponse
    {
        public ScanningData ScanningData { get; set; }
    }
}
