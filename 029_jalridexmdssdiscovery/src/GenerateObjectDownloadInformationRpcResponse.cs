using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

[Serializable]
public sealed class GenerateObjectDownloadInformationRpcResponse : RpcResponse
{
    /// <summary>
    /// This is null when no download information was produced.
    /// </summary>
    public DownloadObjectInformation? DownloadObjectInformation { get; set; }
}
