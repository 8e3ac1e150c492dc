/*
 * Judges from the service's list of written ranges whether a share file has been fully written, by
 * comparing where the data ends with the file's declared length.
 */
using Azure.Storage.Files.Shares;

namespace jalridex.mdss.discovery.azurefiles.service
{
    internal static class AzureFileShareClientExtensions
    {
        internal static async Task<bool> IsUploadFinished(this ShareFileClient fileClient)
        {
            var rangeInfo = (await fileClient.GetRangeListAsync().ConfigureAwait(false)).Value;

            if (rangeInfo.FileContentLength == 0)
            {
                return true;
            }

            // A non-empty file with no written ranges has no data yet, so it counts as unfinished.
            if (!rangeInfo.Ranges.Any())
            {
                return false;
            }

            var lastRange = rangeInfo.Ranges.Last();
            // The last listed range is taken as the end of the written data; e.g. length 100 with
            // a last range at offset 60 and length 40 ends at 100, so it counts as finished.
            return rangeInfo.FileContentLength <= lastRange.Offset + lastRange.Length;
        }
    }
}
