/*
 * Paging window and filter for an audit log query; the handler copies all three values unchanged
 * into its RPC event.
 */
using MediatR;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class EnumerateLogsQueryRequest : IRequest<EnumerateLogsQueryResponse>
{
    internal int StartIndex { get; init; }
    internal int Count { get; init; }
    internal AuditLogFilter AuditLogFilter { get; init; }
}
