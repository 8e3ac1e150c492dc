/*
 * Exposes three authorized endpoints under api/EventBridgeTerraform: generating a Terraform
 * script, running one, and fetching a stored script by storage ID. Each action sends its request
 * through MediatR and turns the handler's result enum into an HTTP status. The injected mediator
 * is the only shared state, so each call stands alone.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// The [controller] token takes the class name without its Controller suffix, and [Authorize]
    /// here covers every action below.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    [SwaggerTag("EventBridge terraform interaction")]
    public class EventBridgeTerraformController : ControllerBase
    {
        /// <summary>
        /// Each action reaches its handler only through this mediator; the controller does no work
        /// of its own.
        /// </summary>
        private readonly IMediator _mediator;

        public EventBridgeTerraformController(IMediator mediator)
        {
            // A null mediator fails at construction rather than on the first request.
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        /// <summary>
        /// Success maps to 200 and Error to 400. Any other enum value throws
        /// ArgumentOutOfRangeException instead of producing an HTTP response.
        /// </summary>
        [HttpPost]
        [SwaggerOperation("Generate EventBridge Terraform Script")]
        public async Task<ActionResult<GenerateEventBridgeTerraformScriptCommandResponse>> GenerateTerraformScript([FromBody] GenerateEventBridgeTerraformScriptCommandRequest terraformGenerateScriptRequest, CancellationToken cancellationToken = default)
        {
            // Check if the CancellationToken has already been requested to cancel the operation.
            cancellationToken.ThrowIfCancellationRequested();

            var response = await _mediator.Send(terraformGenerateScriptRequest, cancellationToken).ConfigureAwait(false);

            return response.Result switch
            {
                GenerateEventBridgeTerraformScriptCommandResponse.ResultType.Success => Ok(response),
                GenerateEventBridgeTerraformScriptCommandResponse.ResultType.Error => BadRequest(response),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Served at api/EventBridgeTerraform/run, but IgnoreApi keeps it out of the API explorer
        /// and so out of the Swagger document.
        /// </summary>
        [HttpPost("run")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [SwaggerOperation("Run EventBridge Terraform Script")]
        public async Task<ActionResult<RunEventBridgeTerraformScriptCommandResponse>> RunTerraformScript([FromBody] RunEventBridgeTerraformScriptCommandRequest runTerraformScriptRequest, CancellationToken cancellationToken = default)
        {
            // Check if the CancellationToken has already been requested to cancel the operation.
            cancellationToken.ThrowIfCancellationRequested();

            var response = await _mediator.Send(runTerraformScriptRequest, cancellationToken).ConfigureAwait(false);

            return response.Result switch
            {
                RunEventBridgeTerraformScriptCommandResponse.ResultType.Success => Ok(response),
                RunEventBridgeTerraformScriptCommandResponse.ResultType.Error => BadRequest(response),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Takes the ID from the path: GET api/EventBridgeTerraform/abc gives StorageId "abc". This
        /// route is also hidden from the API explorer.
        /// </summary>
        [HttpGet("{storageId}")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [SwaggerOperation("Get Terraform script by storage ID")]
        public async Task<ActionResult<GetTerraformScriptQueryResponse>> GetScriptByStorageId(string storageId, CancellationToken cancellationToken = default)
        {
            // Check if the CancellationToken has already been requested to cancel the operation.
            cancellationToken.ThrowIfCancellationRequested();

            var response = await _mediator.Send(new GetTerraformScriptQueryRequest() { StorageId = storageId }, cancellationToken).ConfigureAwait(false);

            // Unlike the two POST actions, this one also has a NotFound result, which maps to 404.
            return response.Result switch
            {
                GetTerraformScriptQueryResponse.ResultType.Error => BadRequest(response),
                GetTerraformScriptQueryResponse.ResultType.Success => Ok(response),
                GetTerraformScriptQueryResponse.ResultType.NotFound => NotFound(response),
                _ => throw new ArgumentOutOfRangeException()
            };
        }
    }
}
