/*
 * Tests an SMTP configuration by publishing a TestSmtpRpcEvent over the event bus as an RPC and
 * awaiting the reply. The event carries the converted configuration and uses the requesting user's
 * email as recipient.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.eventbus;

namespace jalridex.mdcs.api.gateway;

internal sealed class TestSmtpConfigCommandHandler : IRequestHandler<TestSmtpConfigCommandRequest, TestSmtpConfigCommandResponse>
{
    private readonly IEventBusService _eventBusService;

    public TestSmtpConfigCommandHandler(IEventBusService eventBusService)
    {
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
    }

    public async Task<TestSmtpConfigCommandResponse> Handle(TestSmtpConfigCommandRequest request, CancellationToken cancellationToken)
    {
        var rpcResponse = await _eventBusService.PublishRpc<RpcResponse>(new TestSmtpRpcEvent()
        {
            SmtpConfiguration = SmtpToSmtpRpcMessageConverter.ConvertToSmtpRpcMessage(request.SmtpConfig),
            Recipient = request.RequestUserEmail
        }, cancellationToken).ConfigureAwait(false);

        // Any reply result other than Success, whatever it is, is reported as invalid.
        return new TestSmtpConfigCommandResponse()
        {
            IsSmtpConfigValid = rpcResponse.Result == RpcResponse.ResultType.Success
        };
    }
}
