using System;
using System.Text.Json;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;


namespace jalridex.mdss.remediations;

[Serializable]
public sealed class GetObjectInformationRpcEvent : EventBusInternalMessage
{
    /// <remarks>
    /// Uses the Json string due to inconsistencies between the Json parsers in the MDSS services.
    /// </remarks>
    public required string ObjectMetadata { get; set; }

    /// <remarks>
    /// Uses the Json string due to inconsistencies between the Json parsers in the MDSS services.
    /// </remarks>
    public required string StorageMetadata { get; set; }

    /// <summary>
    /// Selects the storage protocol used to fetch the object's information.
    /// </summary>
    public required ProtocolType StorageProtocolType { get; set; }

    /// <summary>
    /// Account metadata is carried as a JSON string, like the other metadata fields.
    /// </summary>
    public required string AccountMetadata { get; set; }
}

/// <summary>
/// Download details for the object plus its name including the folder path.
/// </summary>
[Serializable]
public sealed class GetObjectInformationResponse : RpcResponse
{
    [Newtonsoft.Json.JsonProperty(TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto)] // the bus serializes with Newtonsoft: keep the derived download type
    public DownloadObjectInformation DownloadObjectInformation { get; set; }
    public string ObjectNameWithFolderStructure { get; set; }
}
