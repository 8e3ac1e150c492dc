using jalridex.mdcs.common;
using Microsoft.Graph.Models;

namespace jalridex.mdcs.microsoft;

public interface IPresignedUrlService
{
    /// <summary>
    /// The short-lived, pre-authenticated download address Graph gives with a file item.
    /// </summary>
    RestDownloadObjectInformation GeneratePreSignedUrl(DriveItem driveItem, CancellationToken cancellationToken = default);
}
