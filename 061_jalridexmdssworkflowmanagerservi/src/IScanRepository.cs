/*
 * Data-access contract for Scan records keyed by string id: fetch one, list by workflow id, query
 * through a GetScanEventFilter that returns a GetScanEventFilterResponse, add, delete, and update
 * through an EF Core SetPropertyCalls expression. Writes return a bool.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.workflowmanager.service;

internal interface IScanRepository
{
    Task<Scan> GetById(string scanId, CancellationToken cancellationToken = default);

    Task<IEnumerable<Scan>> GetAllByWorkflowId(string workflowId, CancellationToken cancellationToken = default);

    Task<GetScanEventFilterResponse> GetByEventFilter(GetScanEventFilter getScanEventFilter, CancellationToken cancellationToken = default);

    Task<bool> Add(Scan scan, CancellationToken cancellationToken = default);

    Task<bool> Update(string scanId, Expression<Func<SetPropertyCalls<Scan>, SetPropertyCalls<Scan>>> updateDefinition, CancellationToken cancellationToken = default);

    Task<bool> Delete(string scanId, CancellationToken cancellationToken = default);
}
