/*
 * Terminal outcomes of a remediation run, three of which have alias names.
 */
namespace jalridex.mdss.remediations.service;

internal enum RemediationTerminalState
{
    ScanCancelled,
    ScanFailed,
    RemediationCancelled,
    RemediationFailed,
    /// <summary>
    /// Each alias shares the value of an earlier member (Stopped equals ScanCancelled, 0), so
    /// ToString may print either name and a switch cannot have case labels for both.
    /// </summary>
    Stopped = ScanCancelled,
    Failed = ScanFailed,
    RemediationAborted = RemediationCancelled,
}
