/*
 * Carries an optional new URL, API key and timeout for a scan instance.
 */
namespace jalridex.mdss.workflowmanager.service;

[Serializable]
internal sealed class UpdateScanInstanceDto
{
    public string? Url { get; set; }
    public string? ApiKey { get; set; }
    public TimeSpan? Timeout { get; set; }
}
