/*
 * Declares audit logging of remediation outcomes for a file, in the context of its storage and
 * scan, at a chosen AuditLogLevel.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.remediations.service;
internal interface IObjectRemediationLogService
{
    Task LogAction(FileBaseDto file, 
                        NewStorage storage, 
                        ScanDto scan, 
                        AuditLogLevel logLevel, 
                        RemediationDto remediation,
                        string remediationMetadata = "",
                        CancellationToken cancellationToken = default);
    /// <summary>
    /// This overload takes one ObjectRemediationActionDto instead of a whole RemediationDto; both
    /// overloads default remediationMetadata to an empty string.
    /// </summary>
    Task LogAction(FileBaseDto file, 
                        NewStorage storage, 
                        ScanDto scan, 
                        AuditLogLevel logLevel, 
                        ObjectRemediationActionDto remediationAction,
                        string remediationMetadata = "",
                        CancellationToken cancellationToken = default);
}
