using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

[Serializable]
public sealed class ObjectDownloadInformationRpcResponse : RpcResponse
{
    /// <summary>
    /// This is null when no download information was produced.
    /// </summary>
    [Newtonsoft.Json.JsonProperty(TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto)] // the bus serializes with Newtonsoft: keep the derived download type
    public DownloadObjectInformation? DownloadObjectInformation { get; set; }
}
