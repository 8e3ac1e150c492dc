using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using System;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Event requesting the download information of an object via rpc event bus
/// </summary>
[Serializable]
public sealed class RequestObjectDownloadInformationRpcEvent : EventBusInternalMessage
{
    /// <summary>
    /// Id of the storage holding the object, used to resolve where to download it from.
    /// </summary>
    public required string StorageId { get; set; }

    /// <summary>
    /// Path of the object inside that storage.
    /// </summary>
    public required string ObjectPath { get; set; }

    /// <summary>
    /// Storage metadata of the object, carried as a string.
    /// </summary>
    public required string ObjectStorageMetadata { get; set; }

    /// <summary>
    /// Size of the object in bytes as reported by the storage.
    /// </summary>
    public required long ObjectSize { get; set; }

    /// <summary>
    /// Extra properties as a string; optional, so it may be null.
    /// </summary>
    public string AdditionalProperties { get; set; }
}

/// <summary>
/// Response returned for retrieving download information via rpc event bus 
/// </summary>
[Serializable]
public sealed class ObjectDownloadInformationRpcResponse : RpcResponse
{
    /// <summary>
    /// Null when the download information could not be built.
    /// </summary>
    public DownloadObjectInformation DownloadObjectInformation { get; set; }
}
