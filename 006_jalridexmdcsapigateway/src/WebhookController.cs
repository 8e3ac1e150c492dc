/*
 * Receives AWS EventBridge object events at POST api/webhook/aws and forwards each one through
 * MediatR as a WebhookEventBasedRtpCommandRequest. Callers must authenticate with the API Key
 * scheme and satisfy the HasServicePrivileges policy, and the endpoint is hidden from the API
 * explorer.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace jalridex.mdcs.api.gateway
{
    [ApiController]
    [Route("api/[controller]")]
    [ApiExplorerSettings(IgnoreApi = true)]
    [Authorize(AuthenticationSchemes = "API Key")]
    public class WebhookController: ControllerBase
    {
        private readonly IMediator _mediator;

        public WebhookController(IMediator mediator)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        [HttpPost("aws")]
        [Authorize(Policy = "HasServicePrivileges")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<ActionResult> AwsEventHandler([FromBody] AwsEventBridgeEvent eventBridgeEvent, CancellationToken cancellationToken = default)
        {
            // A request that is already cancelled stops before any command is sent.
            cancellationToken.ThrowIfCancellationRequested();

            // The bucket names the storage (client id or name) and the object key is passed on; a
            // body without Object throws a NullReferenceException here.
            await _mediator.Send(new WebhookEventBasedRtpCommandRequest
            {
                StorageClientId = eventBridgeEvent.Bucket,
                Metadata = new WebHookMetadataRtp(Newtonsoft.Json.JsonConvert.SerializeObject(new WebHookMetadata
                {
                    ObjectPath = eventBridgeEvent.Object.Key
                }))
            }, cancellationToken)
            .ConfigureAwait(false);

            // Returns 200 OK with no body only after the command has been sent and awaited, so an
            // exception from the handler surfaces as a failed request instead.
            return await Task.FromResult(Ok());
        }
    }
}
