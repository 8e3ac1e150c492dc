/*
 * Contract that fetches an object's content, using its scanning data and download information, and
 * returns it as content data.
 */
using jalridex.mdss.downloader;
using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning.service;

public interface IGetObjectStreamService
{
    Task<ContentData> GetObjectStream(ScanningData scanningData, DownloadObjectInformation downloadObjectInformation, CancellationToken cancellationToken = default);
}
