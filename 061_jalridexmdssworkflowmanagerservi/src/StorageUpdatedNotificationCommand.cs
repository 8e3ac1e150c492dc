/*
 * A MediatR request asking that saved move/copy remediation configs whose destination is StorageId
 * take the updated storage details in Storage.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
    public sealed class StorageUpdatedNotificationCommand : IRequest<StorageUpdatedNotificationResponse>
    {
        public required string StorageId { get; set; }

        public required NewStorage Storage { get; set; }
    }
}
