namespace jalridex.mdss.remediations.service;

/// <summary>
///     Indicates what GetScan query to call to get scan
/// </summary>
public enum GetScanQueryToCall
{
    /// <summary>
    /// The values are explicit, so reordering the members leaves them unchanged.
    /// </summary>
    GetById = 0,
    GetByEventFilter = 1
}
