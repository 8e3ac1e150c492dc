/*
 * Declares storage calls for workflow statistics keyed by id: fetch, add, delete, and a partial
 * update. The update sets only the properties named in an Entity Framework Core SetPropertyCalls
 * expression, and each write reports success as a boolean.
 */
using Microsoft.EntityFrameworkCore.Query;
using System.Linq.Expressions;

namespace jalridex.mdss.workflowmanager.service
{
    internal interface IWorkflowStatisticsRepository
    {
        internal Task<WorkflowStatistics> GetById(string workflowStatisticsId, CancellationToken cancellationToken = default);

        internal Task<bool> Add(WorkflowStatistics workflowStatistics, CancellationToken cancellationToken = default);

        internal Task<bool> Delete(string workflowStatisticsId, CancellationToken cancellationToken = default);

        internal Task<bool> Update(
            string workflowStatisticsId,
            Expression<Func<SetPropertyCalls<WorkflowStatistics>, SetPropertyCalls<WorkflowStatistics>>> updateDefinition,
            CancellationToken cancellationToken = default);
    }
}
