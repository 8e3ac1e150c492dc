using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System;
using System.Collections.Generic;

namespace jalridex.mdcs.scanning.service;

#region eventbus messages

#region Results SerializationBinders

/// <summary>
/// Message used to request adding a new ScanPool
/// </summary>
[Serializable]
internal sealed class AddScanPoolEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// Scan pool to add; the response returns the id assigned to it.
    /// </summary>
    public required AddScanPoolDto ScanPool { get; set; }
}

/// <summary>
/// Message used to request deleting a ScanPool
/// </summary>
[Serializable]
internal sealed class DeleteScanPoolEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// Id of the scan pool to delete.
    /// </summary>
    public required string ScanPoolId { get; set; }
}

/// <summary>
/// Message used to acknowledge when we receive a multiple ScanPool request message
/// </summary>
[Serializable]
internal sealed class GetMultipleScanPoolsEvent : EventBusInternalMessage
{ }

/// <summary>
/// Message used to acknowledge when we receive a single ScanPool request message
/// </summary>
[Serializable]
internal sealed class GetSingleScanPoolEvent : EventBusInternalMessage
{
    /// <summary>
    /// Filter identifying the single scan pool to return.
    /// </summary>
    public required SingleScanPoolFilter SingleScanPoolFilter { get; set; }
}

/// <summary>
/// Message used to request importing a scan pool in DB
/// </summary>
[Serializable]
internal sealed class ImportScanPoolEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// Scan pool data to import into the database.
    /// </summary>
    public required ImportScanPoolDto ScanPool { get; set; }
}

/// <summary>
/// Message used to notify that a ScanPool has to be refreshed
/// </summary>
[Serializable]
internal sealed class RefreshScanPoolEvent : EventBusInternalMessage
{
    /// <summary>
    /// Id of the pool to refresh; always set, even when ScanPool is null.
    /// </summary>
    public required string ScanPoolId { get; set; }

    /// <summary>
    /// Optional snapshot of the pool; not required, so receivers must handle null.
    /// </summary>
    public ScanPoolDto ScanPool { get; set; }

    /// <summary>
    /// Action that caused the refresh; holds the enum default when not set.
    /// </summary>
    public ScanPoolActionType ScanPoolActionType { get; set; }
}

/// <summary>
/// Message used to request updating an existing ScanPool
/// </summary>
[Serializable]
internal sealed class UpdateScanPoolEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// Id of the pool to update; the new values are taken from ScanPool below.
    /// </summary>
    public required string ScanPoolId { get; set; }

    /// <summary>
    /// New values for the pool named by ScanPoolId.
    /// </summary>
    public required UpdateScanPoolDto ScanPool { get; set; }
}
#endregion

#region RpcResponse SerializationBinders

/// <summary>
/// Response returned for adding a new ScanPool
/// </summary>
[Serializable]
internal sealed class AddScanPoolRpcResponse : RpcResponse
{
    /// <summary>
    /// Id assigned to the added scan pool.
    /// </summary>
    public string ScanPoolId { get; set; }
}

/// <summary>
/// Response returned for deleteing a ScanPool
/// </summary>
[Serializable]
internal sealed class DeleteScanPoolRpcResponse : RpcResponse
{ }

/// <summary>
/// Response returned for finding a set of ScanPools
/// </summary>
[Serializable]
internal sealed class GetMultipleScanPoolsRpcResponse : RpcResponse
{
    /// <summary>
    /// All scan pools; may be empty.
    /// </summary>
    public IEnumerable<ScanPoolDto> ScanPools { get; set; }
}

/// <summary>
/// Response returned for finding a specific ScanPool
/// </summary>
[Serializable]
internal sealed class GetSingleScanPoolRpcResponse : RpcResponse
{
    /// <summary>
    /// Matching scan pool, or null when none was found.
    /// </summary>
    public ScanPoolDto ScanPool { get; set; }
}

/// <summary>
/// Response returned for importing a ScanPool
/// </summary>
[Serializable]
internal sealed class ImportScanPoolRpcResponse : RpcResponse
{
    /// <summary>
    /// ScanPoolId that was generated during import passed to the client
    /// </summary>
    public string ImportedScanPoolId { get; init; }

    /// <summary>
    /// ScanPoolId that was a custom Pool that has been replaced during import passed to the client
    /// </summary>
    public string ReplacedDefaultPoolId { get; init; }
}

/// <summary>
/// Response returned for updating a ScanPool
/// </summary>
[Serializable]
internal sealed class UpdateScanPoolRpcResponse : RpcResponse
{ }
#endregion

#endregion
