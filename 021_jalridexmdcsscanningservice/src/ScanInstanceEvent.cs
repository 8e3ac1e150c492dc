using jalridex.mdss.core.infrastructure;
using System;
using System.Collections.Generic;

namespace jalridex.mdcs.scanning.service;

#region eventbus messages

#region Results SerializationBinders

/// <summary>
/// Message used to request adding a new ScanInstance
/// </summary>
[Serializable]
internal sealed class AddScanInstanceEvent : jalridex.mdss.eventbus.common.EventBusInternalLogMessage
{
    /// <summary>
    /// New scan instance to add; the response returns the id assigned to it.
    /// </summary>
    public required jalridex.mdss.core.infrastructure.AddScanInstanceDto ScanInstance { get; set; }
}

/// <summary>
/// Message used to request deleting a ScanInstance
/// </summary>
[Serializable]
internal sealed class DeleteScanInstanceEvent : jalridex.mdss.eventbus.common.EventBusInternalLogMessage
{
    /// <summary>
    /// Id of the scan instance to delete.
    /// </summary>
    public required string ScanInstanceId { get; set; }
}

/// <summary>
/// Message used to acknowledge when we receive a multiple ScanInstances request message
/// </summary>
[Serializable]
internal sealed class GetMultipleScanInstancesEvent : jalridex.mdss.eventbus.common.EventBusInternalMessage
{
    /// <summary>
    /// Filter selecting which scan instances are returned.
    /// </summary>
    public required MultipleScanInstancesFilter MultipleScanInstancesFilter { get; set; }
}

/// <summary>
/// Message used to acknowledge when we receive a single ScanInstance request message
/// </summary>
[Serializable]
internal sealed class GetSingleScanInstanceEvent : jalridex.mdss.eventbus.common.EventBusInternalMessage
{
    /// <summary>
    /// Filter identifying the single scan instance to return.
    /// </summary>
    public required SingleScanInstanceFilter SingleScanInstanceFilter { get; set; }
}

/// <summary>
/// Message used to request importing a ScanInstance in DB
/// </summary>
[Serializable]
internal sealed class ImportScanInstanceEvent : jalridex.mdss.eventbus.common.EventBusInternalLogMessage
{
    /// <summary>
    /// Scan instance data to import into the database.
    /// </summary>
    public required ImportScanInstanceDto ScanInstance { get; set; }
}

/// <summary>
/// Message used to request updating an existing ScanInstance
/// </summary>
[Serializable]
internal sealed class UpdateScanInstanceEvent : jalridex.mdss.eventbus.common.EventBusInternalLogMessage
{
    /// <summary>
    /// Id of the scan instance to update; the new values are taken from ScanInstance below.
    /// </summary>
    public required string ScanInstanceId { get; set; }

    /// <summary>
    /// New values for the scan instance named by ScanInstanceId.
    /// </summary>
    public required UpdateScanInstanceDto ScanInstance { get; set; }
}
#endregion

#region RpcResponse SerializationBinders

/// <summary>
/// Response returned for adding a new ScanInstance
/// </summary>
[Serializable]
internal sealed class AddScanInstanceRpcResponse : jalridex.mdss.eventbus.common.RpcResponse
{
    /// <summary>
    /// Id assigned to the added scan instance.
    /// </summary>
    public string ScanInstanceId { get; set; }
}

/// <summary>
/// Response returned for deleting a ScanInstance
/// </summary>
[Serializable]
internal sealed class DeleteScanInstanceRpcResponse : jalridex.mdss.eventbus.common.RpcResponse
{ }

/// <summary>
/// Response returned for finding a set of ScanInstances
/// </summary>
[Serializable]
internal sealed class GetMultipleScanInstancesRpcResponse : jalridex.mdss.eventbus.common.RpcResponse
{
    /// <summary>
    /// Scan instances matching the filter; may be empty.
    /// </summary>
    public IEnumerable<ScanInstanceDto> ScanInstances { get; set; }
}

/// <summary>
/// Response returned for finding a specific ScanInstance
/// </summary>
[Serializable]
internal sealed class GetSingleScanInstanceRpcResponse : jalridex.mdss.eventbus.common.RpcResponse
{
    /// <summary>
    /// Matching scan instance, or null when none was found.
    /// </summary>
    public ScanInstanceDto ScanInstance { get; set; }
}

/// <summary>
/// Response returned for importing a ScanInstance
/// </summary>
[Serializable]
internal sealed class ImportScanInstanceRpcResponse : jalridex.mdss.eventbus.common.RpcResponse { }

/// <summary>
/// Response returned for testing if a scan instance is operational
/// </summary>
[Serializable]
internal sealed class TestScanInstanceRpcResponse : jalridex.mdss.eventbus.common.RpcResponse { }

/// <summary>
/// Response returned for updating a ScanInstance
/// </summary>
[Serializable]
internal sealed class UpdateScanInstanceRpcResponse : jalridex.mdss.eventbus.common.RpcResponse { }

#endregion

#endregion
