/*
 * Bus message that starts an on-demand discovery for one scan and workflow, with database
 * discovery details and a filter that limits which files are enumerated.
 */
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

[Serializable]
public sealed class OnDemandFilteredDiscoveryEvent : EventBusInternalLogMessage
{
    public required string ScanId { get; set; }
    public required string WorkflowId { get; set; }
    
    public required ObjectDatabaseDiscoveryInformation DiscoveryInformation { get; set; }
    
    public required FileEnumerationFilter FileEnumerationFilter { get; set; }
}
