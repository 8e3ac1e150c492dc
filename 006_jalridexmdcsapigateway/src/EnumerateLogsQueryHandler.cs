/*
 * Serves a paged audit log query over the event bus. The request's start index, count and filter
 * are copied into a RetrieveLogsRpcEvent, published, and the reply is awaited. A failed reply maps
 * InternalError to InternalError and anything else to Error, keeping the message and key. A
 * successful reply is flattened into AuditLogDto rows. The total is taken from the reply as is,
 * while the filter count is the number of rows returned.
 */
using MediatR;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal class EnumerateLogsQueryHandler : IRequestHandler<EnumerateLogsQueryRequest, EnumerateLogsQueryResponse>
{
    private readonly IEventBusService _eventBusService;

    public EnumerateLogsQueryHandler(IEventBusService eventBusService)
    {
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
    }

    public async Task<EnumerateLogsQueryResponse> Handle(EnumerateLogsQueryRequest request,
        CancellationToken cancellationToken = default)
    {
        // Checked once before building the event; after that the token is passed to the RPC call.
        cancellationToken.ThrowIfCancellationRequested();
        var rpcEvent = new RetrieveLogsRpcEvent();
        rpcEvent.StartIndex = request.StartIndex;
        rpcEvent.Count = request.Count;
        rpcEvent.AuditLogFilter = request.AuditLogFilter;

        var rpcResponse = await _eventBusService.PublishRpc<RetrieveLogsRpcResponse>(rpcEvent, cancellationToken).ConfigureAwait(false);
        if (rpcResponse.Result != RpcResponse.ResultType.Success)
        {
            return new EnumerateLogsQueryResponse
            {
                Result = rpcResponse.Result == RpcResponse.ResultType.InternalError
                    ? EnumerateLogsQueryResponse.ResultType.InternalError
                    : EnumerateLogsQueryResponse.ResultType.Error,
                ResponseMessage = rpcResponse.ResponseMessage,
                ResponseKey = rpcResponse.ResponseKey
            };
        }

        // Moves the fields held under Properties onto flat DTO fields and converts the level with
        // ToAuditLogLevel; ToList materializes the rows so their count is available below.
        var logs = rpcResponse.Entries.Select(log => new AuditLogDto
        {
            Id = log.Id,
            UserId = log.Properties.UserId,
            UserName = log.Properties.UserName,
            TimeStamp = log.Properties.EventTimestamp,
            Details = log.RenderedMessage,
            LogType = log.Properties.LogType,
            Category = log.Properties.Category,
            LogLevel = log.Level.ToAuditLogLevel()

        }).ToList();

        // With StartIndex 20, Count 10 and ten rows returned, FilterCount is 10 whatever
        // TotalCount the reply carries.
        return new EnumerateLogsQueryResponse
        {
            Result = EnumerateLogsQueryResponse.ResultType.Success,
            Entries = logs,
            TotalCount = rpcResponse.TotalCount,
            FilterCount = logs.Count
        };
    }
}
