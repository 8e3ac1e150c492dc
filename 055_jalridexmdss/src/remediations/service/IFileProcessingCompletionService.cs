/*
 * Records a file's final processing outcome as failed, cancelled or available, given its scan and
 * workflow; shouldNotify decides whether a post-processed event is published.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.remediations.service;

public interface IFileProcessingCompletionService
{
    Task UpdateFileWithFailed(
        FileDto file,
        ScanDto scan,
        WorkflowDto workflow,
        bool shouldNotify,
        CancellationToken cancellationToken = default);

    Task UpdateFileWithCancelled(
        FileDto file,
        ScanDto scan,
        WorkflowDto workflow,
        bool shouldNotify,
        CancellationToken cancellationToken = default);

    Task UpdateFileWithAvailable(
        FileDto file,
        ScanDto scan,
        WorkflowDto workflow,
        bool shouldNotify,
        CancellationToken cancellationToken = default);
}
