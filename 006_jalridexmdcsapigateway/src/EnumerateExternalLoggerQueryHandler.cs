/*
 * Answers a query for external logger configurations by sending an empty RPC event over the event
 * bus and waiting for its reply. A non-success reply maps InternalError to InternalError and every
 * other result to Error, passing the message and key through. On success each entry is converted
 * to a DTO.
 */
using MediatR;
using jalridex.mdcs.eventbus;

namespace jalridex.mdcs.api.gateway;

internal class EnumerateExternalLoggerQueryHandler : IRequestHandler<EnumerateExternalLoggersQueryRequest,
    EnumerateExternalLoggersQueryResponse>
{
    private readonly IEventBusService _eventBusService;

    public EnumerateExternalLoggerQueryHandler(IEventBusService eventBusService)
    {
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
    }

    public async Task<EnumerateExternalLoggersQueryResponse> Handle(EnumerateExternalLoggersQueryRequest request,
        CancellationToken cancellationToken = default)
    {
        // Cancellation is checked once before publishing; after that the token is passed on to the
        // RPC call.
        cancellationToken.ThrowIfCancellationRequested();

        var rpcResponse = await
            _eventBusService.PublishRpc<RetrieveExternalLoggersRpcResponse>(new RetrieveExternalLoggersRpcEvent(), cancellationToken).ConfigureAwait(false);
        if (rpcResponse.Result != RpcResponse.ResultType.Success)
        {
            return new EnumerateExternalLoggersQueryResponse
            {
                Result = rpcResponse.Result == RpcResponse.ResultType.InternalError
                    ? EnumerateExternalLoggersQueryResponse.ResultType.InternalError
                    : EnumerateExternalLoggersQueryResponse.ResultType.Error,
                ResponseMessage = rpcResponse.ResponseMessage,
                ResponseKey = rpcResponse.ResponseKey
            };

        }

        var response = new EnumerateExternalLoggersQueryResponse();
        response.Result = EnumerateExternalLoggersQueryResponse.ResultType.Success;
        // Select is lazy, so each entry is converted only when Entries is enumerated, for example
        // during serialization.
        response.Entries = rpcResponse.Entries.Select(ExternalLoggerConfigDtoConverter.ConvertToDto);
        return response;
    }
}
