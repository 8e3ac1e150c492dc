/*
 * Carries an optional new name for a scan pool.
 */
namespace jalridex.mdss.workflowmanager.service;

[Serializable]
internal sealed class UpdateScanPoolDto
{
    public string? Name { get; set; }
}
