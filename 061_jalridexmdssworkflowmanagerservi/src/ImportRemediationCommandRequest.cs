/*
 * Command to import one remediation, handled by ImportRemediationCommandHandler. Remediations is
 * checked for ManualDownload or DataTransfer entries before user companions are added, and all
 * three members must be set at creation.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service
{
    [Serializable]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
    sealed class ImportRemediationCommandRequest : LogRequest, IRequest<ImportRemediationCommandResponse>
    {
        #region Declarations

        internal required ImportRemediationDto ImportRemediationDto { get; init; }
        internal required List<NewStorage> Storages { get; init; }
        internal required ICollection<RemediationDto> Remediations { get; init; }

        #endregion
    }
}
