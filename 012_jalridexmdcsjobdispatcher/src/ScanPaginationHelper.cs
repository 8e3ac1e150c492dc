/*
 * Gathers every page of a paged scan query into one response. It calls the supplied delegate with
 * a skip and page size until a page comes back short or the reported total is reached. A failed
 * page aborts the loop, and that page's response is returned as is.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

internal static class ScanPaginationHelper
{
    internal const int PageSize = 5000;

    public static async Task<GetScanEventRpcResponse> FetchAllPages(
        Func<int, int, Task<GetScanEventRpcResponse>> fetchPage,
        CancellationToken cancellationToken)
    {
        var allScans = new List<ScanDto>();
        var currentSkip = 0;
        long? totalCount = null;

        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var response = await fetchPage(currentSkip, PageSize);

            if (response.Result != RpcResponse.ResultType.Success || response.Scans == null)
            {
                return response;
            }

            // The total is taken from the first page that reports a positive count and kept for
            // later pages.
            totalCount ??= response.TotalCount > 0 ? response.TotalCount : null;

            var pageScans = response.Scans.ToList();
            allScans.AddRange(pageScans);

            // With 12,000 scans, pages of 5000, 5000 and 2000 come from skips 0, 5000 and 10000,
            // and the short third page ends the loop; with exactly 10,000, the total check stops
            // after page two without fetching an empty third page.
            if (pageScans.Count < PageSize)
            {
                break;
            }

            if (totalCount.HasValue && allScans.Count >= totalCount.Value)
            {
                break;
            }

            currentSkip += PageSize;
        }

        // When no page reported a positive total, the number of collected scans is used instead.
        return new GetScanEventRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            Scans = allScans,
            TotalCount = totalCount ?? allScans.Count
        };
    }
}
