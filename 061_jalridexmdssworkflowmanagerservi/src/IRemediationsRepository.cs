/*
 * Data-access contract for Remediation records: list all, fetch one by id, list those for a
 * workflow id, add, delete, and update through an EF Core SetPropertyCalls expression. Add, Delete
 * and Update return a bool; the workflow lookup's token has no default, so callers must pass one.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.workflowmanager.service;

internal interface IRemediationsRepository
{
    internal Task<IEnumerable<Remediation>> GetAll(CancellationToken cancellationToken = default);

    internal Task<Remediation> GetById(string filterId, CancellationToken cancellationToken = default);

    internal Task<bool> Add(Remediation filter, CancellationToken cancellationToken = default);

    internal Task<bool> Delete(string filterId, CancellationToken cancellationToken = default);

    internal Task<bool> Update(string filterId,
                               Expression<Func<SetPropertyCalls<Remediation>, SetPropertyCalls<Remediation>>> updateDefinition,
                               CancellationToken cancellationToken = default);
    internal Task<IEnumerable<Remediation>> GetByWorkflowId(string requestWorkflowId,
                                                            CancellationToken cancellationToken);
}
