/*
 * Forwards a request to modify an external logger over the event bus as a request/reply RPC and
 * converts the reply back into a command response. Handle builds the RPC event from the request
 * and awaits the reply. The logger type is cast across enums, and the connection settings go
 * through ExternalLoggerConfigDtoConverter. The reply's result, config, response key and message
 * are then copied onto the response, with GetResult translating the result enum case by case. No
 * state is kept between calls apart from the injected bus.
 */
using MediatR;
using jalridex.mdcs.eventbus;

namespace jalridex.mdcs.api.gateway
{
    internal class ModifyExternalLoggerCommandHandler : IRequestHandler<ModifyExternalLoggerCommandRequest, ModifyExternalLoggerCommandResponse>
    {
        /// <summary>
        /// Event bus used for the RPC round trip. The constructor's check makes it non-null for the
        /// handler's lifetime.
        /// </summary>
        private readonly IEventBusService _eventBusService;

        public ModifyExternalLoggerCommandHandler(
            IEventBusService eventBusService)
        {
            // A missing bus fails at construction rather than on the first Handle call.
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        }

        public async Task<ModifyExternalLoggerCommandResponse> Handle(ModifyExternalLoggerCommandRequest request,
            CancellationToken cancellationToken = default)
        {
            // Stops before publishing, so a request that is already cancelled sends no RPC.
            cancellationToken.ThrowIfCancellationRequested();

            // The token is also handed to PublishRpc. The LoggerType cast converts by underlying
            // numeric value, so the request enum and models.ExternalLoggerType must keep matching
            // numbers for the same logger kinds.
            var result = await _eventBusService.PublishRpc<ModifyExternalLoggerRpcResponse>(
                new ModifyExternalLoggerRpcEvent
                {
                    OperationType = request.OperationType,
                    Config = new ExternalLoggerConfigRpcMessage
                    {
                        Id = request.Id,
                        IsEnabled = request.IsEnabled,
                        LoggerType = (models.ExternalLoggerType)request.LoggerType,
                        ConnectionSettings = ExternalLoggerConfigDtoConverter.ConvertToRpcMessage(request.LoggerType, request.ConnectionSettings)
                    }
                }, cancellationToken).ConfigureAwait(false);

            // GetResult can throw for an unmapped RPC result, in which case no response is built.
            return new ModifyExternalLoggerCommandResponse
            {
                Result = GetResult(result.Result),
                ExternalLogger = ExternalLoggerConfigDtoConverter.ConvertToDto(result.Config),
                ResponseKey = result.ResponseKey,
                ResponseMessage = result.ResponseMessage
            };
        }

        /// <summary>
        /// Maps each of the seven RPC outcomes to the command outcome of the same name. For
        /// example, FailedNotFound becomes FailedNotFound.
        /// </summary>
        private static ModifyExternalLoggerCommandResponse.ResultType GetResult(ModifyExternalLoggerRpcResponse.ResultType rpcMessageResultType)
        {
            // Any RPC value without a case here throws ArgumentOutOfRangeException, so a new RPC
            // result member needs a matching arm and command enum member.
            return rpcMessageResultType switch
            {
                ModifyExternalLoggerRpcResponse.ResultType.Success =>
                    ModifyExternalLoggerCommandResponse.ResultType.Success,

                ModifyExternalLoggerRpcResponse.ResultType.Failed =>
                    ModifyExternalLoggerCommandResponse.ResultType.Failed,

                ModifyExternalLoggerRpcResponse.ResultType.FailedToTestConfiguration =>
                    ModifyExternalLoggerCommandResponse.ResultType.FailedToTestConfiguration,

                ModifyExternalLoggerRpcResponse.ResultType.FailedSameConfiguration =>
                    ModifyExternalLoggerCommandResponse.ResultType.FailedSameConfiguration,

                ModifyExternalLoggerRpcResponse.ResultType.FailedAlreadyEnabledDisabled =>
                    ModifyExternalLoggerCommandResponse.ResultType.FailedAlreadyEnabledDisabled,

                ModifyExternalLoggerRpcResponse.ResultType.FailedNotFound =>
                    ModifyExternalLoggerCommandResponse.ResultType.FailedNotFound,

                ModifyExternalLoggerRpcResponse.ResultType.FailedNumberOfIntegrationsExceeded =>
                    ModifyExternalLoggerCommandResponse.ResultType.FailedNumberOfIntegrationsExceeded,

                _ => throw new ArgumentOutOfRangeException(nameof(rpcMessageResultType), rpcMessageResultType, null)
            };
        }
    }
}
