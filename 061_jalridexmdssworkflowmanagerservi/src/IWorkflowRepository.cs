/*
 * Declares asynchronous, cancellable storage calls for workflows. Reads return one workflow by id,
 * the default one, the first one, all of them, or those for one scan pool. Writes report success
 * as a boolean. Update does not take a whole workflow: it takes an Entity Framework Core
 * SetPropertyCalls expression that names only the properties to set on the workflow with the given
 * id.
 */
using Microsoft.EntityFrameworkCore.Query;
using System.Linq.Expressions;

namespace jalridex.mdss.workflowmanager.service
{
    internal interface IWorkflowRepository
    {
        internal Task<Workflow> GetById(string workflowId, CancellationToken cancellationToken = default);

        internal Task<Workflow> GetDefault(CancellationToken cancellationToken = default);

        internal Task<Workflow> GetFirst(CancellationToken cancellationToken = default);

        internal Task<IEnumerable<Workflow>> GetAll(CancellationToken cancellationToken = default);

        internal Task<IEnumerable<Workflow>> GetAllByScanPoolId(string scanPoolId, CancellationToken cancellationToken = default);

        internal Task<bool> Add(Workflow workflow, CancellationToken cancellationToken = default);

        internal Task<bool> Delete(string workflowId, CancellationToken cancellationToken = default);

        internal Task<bool> Update(
            string workflowId,
            Expression<Func<SetPropertyCalls<Workflow>, SetPropertyCalls<Workflow>>> updateDefinition,
            CancellationToken cancellationToken = default);
    }
}
