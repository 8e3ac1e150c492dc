using System.Collections.Generic;
using jalridex.mdss.eventbus.common;


namespace jalridex.mdss.remediations;

/// <summary>
/// Asks a specific storage handler to delete the listed folders.
/// </summary>
public sealed class DeleteFoldersSpecificEvent : EventBusInternalMessage
{
    /// <remarks>
    /// Uses the Json string due to inconsistencies between the Json parsers in the MDSS services.
    /// </remarks>
    public required string StorageMetadata { get; set; }
    /// <summary>
    /// Account metadata is also carried as a JSON string.
    /// </summary>
    public required string AccountMetadata { get; set; }

    public required IEnumerable<string> FolderPaths { get; set; }
    
    public required ProtocolType StorageProtocolType { get; set; }
}
