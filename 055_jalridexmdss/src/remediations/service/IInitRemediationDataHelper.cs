/*
 * Declares how the data for remediating one object is gathered. InitRemediationData turns an
 * object id into a tuple of file, scan, storage, account and workflow. The Initialize methods turn
 * a file and workflow into sequences of remediation contexts, one method per remediation kind. All
 * of them except the discovery method also take a scan instance id.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.remediations.service;
internal interface IInitRemediationDataHelper
{
    Task<(FileDto file, ScanDto scanDto, NewStorage storageDto, AccountDto accountDto, WorkflowDto workflowDto)> InitRemediationData(string objectId,
        CancellationToken cancellationToken = default);
    Task<IEnumerable<RemediationDataContext>> InitializeBlockedRemediations(FileDto file,
        WorkflowDto workflowDto,
        string scanInstanceId,
        CancellationToken cancellationToken = default);
    Task<IEnumerable<RemediationDataContext>> InitializeAllowedRemediations(FileDto file,
        WorkflowDto workflowDto,
        string scanInstanceId,
        CancellationToken cancellationToken = default);
    Task<IEnumerable<RemediationDataContext>> InitializeSanitizationRemediations(FileDto file,
        WorkflowDto workflowDto,
        string scanInstanceId,
        CancellationToken cancellationToken = default);
    Task<IEnumerable<RemediationDataContext>> InitializeTaggingRemediation(FileDto file,
        WorkflowDto workflowDto,
        string scanInstanceId,
        CancellationToken cancellationToken = default);
    Task<IEnumerable<RemediationDataContext>> InitializeScanFileVersionsRemediation(FileDto file,
        WorkflowDto workflowDto, string scanInstanceId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the other initializers, this one takes no scan instance id and yields
    /// DiscoveryRemediationDataContext instead of RemediationDataContext.
    /// </summary>
    Task<IEnumerable<DiscoveryRemediationDataContext>> InitializeDiscoveredRemediations(FileDto fileDto,
        WorkflowDto workflowDto, CancellationToken cancellationToken = default);
}
