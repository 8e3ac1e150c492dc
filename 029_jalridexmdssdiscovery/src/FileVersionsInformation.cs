/*
 * Pairs one file version's object information with its download information.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery;

[Serializable]
public sealed class FileVersionsInformation
{
    public required ObjectInformation ObjectInformation { get; set; }
    public required DownloadObjectInformation DownloadObjectInformation { get; set; }
}
