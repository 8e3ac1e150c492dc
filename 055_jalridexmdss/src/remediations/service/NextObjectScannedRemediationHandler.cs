using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// Pairs an <see cref="IFileRemediationHandler"/> with its remediation schedule state.
/// </summary>
internal sealed class NextObjectScannedRemediationHandler
{
    /// <summary>
    /// Both properties are init-only and not required, so either one may be null when an
    /// initializer leaves it out.
    /// </summary>
    public IFileRemediationHandler RemediationHandler { get; init; }
    public RemediationScheduleState RemediationScheduleState { get; init; }
}
