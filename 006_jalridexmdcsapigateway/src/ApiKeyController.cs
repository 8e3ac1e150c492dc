/*
 * Exposes HTTP endpoints for API keys under api/ApiKey, all gated by the administrative policy:
 * generating a key value, listing keys for a user, and adding, updating and deleting keys. Each
 * action checks cancellation, sends one MediatR request through the injected mediator, and maps
 * the response's Result enum to 200, 400 or 404 with the response as the body. The add, update and
 * delete actions also publish an audit notification with the calling user's id and the full
 * response. That publish comes after the send and before the status is chosen, so failed attempts
 * are audited as well as successful ones. Every action is hidden from the API explorer but stays
 * routable.
 */
#nullable enable
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Swashbuckle.AspNetCore.Annotations;

namespace jalridex.mdcs.api.gateway
{
    [SwaggerTag("List, add and delete API Keys")]
    [Route("api/[controller]")]
    [ApiController]
    [Authorize(Policy = Constants.Authorization.Policies.HasAdministrativePrivileges)]
    public sealed class ApiKeyController : ControllerBase
    {
        /// <summary>
        /// Only collaborator of the controller; the constructor rejects null, so the actions use it
        /// without further checks.
        /// </summary>
        private readonly IMediator _mediator;

        public ApiKeyController(IMediator mediator)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        /// <summary>
        /// IgnoreApi removes the action from the generated API description only; routing and the
        /// authorization policy still apply.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpGet("generate")]
        [Authorize(Policy = Constants.Authorization.Policies.HasAdministrativePrivileges)]
        public async Task<ActionResult<GenerateApiKeyCommandResponse>> GenerateApiKey(
            CancellationToken cancellationToken = default)
        {
            // Stops before any mediator work if the request was already aborted; the
            // OperationCanceledException propagates instead of a status code being returned.
            cancellationToken.ThrowIfCancellationRequested();

            var generateApiKeyCommandResponse = await _mediator
                .Send(new GenerateApiKeyCommandRequest(), cancellationToken)
                .ConfigureAwait(false);

            // Any Result value not listed here throws instead of producing a response, so a new
            // enum member needs its own case.
            return generateApiKeyCommandResponse.Result switch
            {
                GenerateApiKeyCommandResponse.ResultType.Success => Ok(generateApiKeyCommandResponse),
                GenerateApiKeyCommandResponse.ResultType.FailedGenerateApiKey => BadRequest(generateApiKeyCommandResponse),
                _ => throw new ArgumentOutOfRangeException(nameof(GenerateApiKeyCommandResponse.Result))
            };
        }

        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpGet("{userId?}")]
        [Authorize(Policy = Constants.Authorization.Policies.HasAdministrativePrivileges)]
        public async Task<ActionResult<GetApiKeysByUserIdQueryResponse>> GetApiKeysByUserId(string userId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var getApiKeysQueryResponse = await _mediator
                .Send(new GetApiKeysByUserIdQueryRequest {UserId = userId ?? this.GetCurrentUserId()},
                    cancellationToken).ConfigureAwait(false);

            return getApiKeysQueryResponse.Result switch
            {
                GetApiKeysByUserIdQueryResponse.ResultType.Success => Ok(getApiKeysQueryResponse),
                GetApiKeysByUserIdQueryResponse.ResultType.FailedUserNotFound => NotFound(getApiKeysQueryResponse),
                _ => throw new ArgumentOutOfRangeException(nameof(GetApiKeysByUserIdQueryResponse.Result))
            };
        }

        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpPost]
        [Authorize(Policy = Constants.Authorization.Policies.HasAdministrativePrivileges)]
        public async Task<ActionResult<AddApiKeyCommandResponse>> AddApiKey(
            [FromBody] AddApiKeyCommandRequest addApiKeyCommandRequest, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var addApiKeyCommandResponse = await _mediator
                .Send(addApiKeyCommandRequest, cancellationToken)
                .ConfigureAwait(false);

            // Published only after Send returns, so AuditData holds the outcome. It runs whatever
            // the Result is, so a rejected add is still recorded against the requesting user.
            await _mediator.Publish(new AddApiKeyAuditNotification
            {
                RequestUserId = this.GetCurrentUserId(),
                AuditData = addApiKeyCommandResponse
            }, cancellationToken).ConfigureAwait(false);

            return addApiKeyCommandResponse.Result switch
            {
                AddApiKeyCommandResponse.ResultType.Success => Ok(addApiKeyCommandResponse),
                AddApiKeyCommandResponse.ResultType.FailedUserNotFound => NotFound(addApiKeyCommandResponse),
                AddApiKeyCommandResponse.ResultType.FailedApiKeyAlreadyExists => BadRequest(addApiKeyCommandResponse),
                AddApiKeyCommandResponse.ResultType.FailedToAddApiKey => BadRequest(addApiKeyCommandResponse),
                _ => throw new ArgumentOutOfRangeException(nameof(AddApiKeyCommandResponse.Result))
            };
        }

        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpPut]
        [Authorize(Policy = Constants.Authorization.Policies.HasAdministrativePrivileges)]
        public async Task<ActionResult<UpdateApiKeyCommandResponse>> UpdateApiKey(
            [FromBody] UpdateApiKeyCommandRequest updateApiKeyCommandRequest, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var updateApiKeyCommandResponse = await _mediator
                .Send(updateApiKeyCommandRequest, cancellationToken)
                .ConfigureAwait(false);

            // Follows the same audit pattern as AddApiKey: the response is recorded for every
            // outcome before the status is chosen.
            await _mediator.Publish(new UpdateApiKeyAuditNotification
            {
                RequestUserId = this.GetCurrentUserId(),
                AuditData = updateApiKeyCommandResponse
            }, cancellationToken).ConfigureAwait(false);

            return updateApiKeyCommandResponse.Result switch
            {
                UpdateApiKeyCommandResponse.ResultType.Success => Ok(updateApiKeyCommandResponse),
                UpdateApiKeyCommandResponse.ResultType.FailedApiKeyNotFound => NotFound(updateApiKeyCommandResponse),
                UpdateApiKeyCommandResponse.ResultType.FailedApiKeyAlreadyExists => BadRequest(updateApiKeyCommandResponse),
                UpdateApiKeyCommandResponse.ResultType.FailedToUpdateApiKey => BadRequest(updateApiKeyCommandResponse),
                _ => throw new ArgumentOutOfRangeException(nameof(UpdateApiKeyCommandResponse.Result))
            };
        }

        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpDelete("{id}")]
        [Authorize(Policy = Constants.Authorization.Policies.HasAdministrativePrivileges)]
        public async Task<ActionResult<DeleteApiKeyCommandResponse>> DeleteApiKeyById(string id,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var deleteApiKeyCommandResponse = await _mediator
                .Send(new DeleteApiKeyCommandRequest {Id = id}, cancellationToken)
                .ConfigureAwait(false);

            // The delete response, including failures, is audited before it is mapped to a status.
            await _mediator.Publish(new DeleteApiKeyAuditNotification
            {
                RequestUserId = this.GetCurrentUserId(),
                AuditData = deleteApiKeyCommandResponse,
            }, cancellationToken).ConfigureAwait(false);

            return deleteApiKeyCommandResponse.Result switch
            {
                DeleteApiKeyCommandResponse.ResultType.Success => Ok(deleteApiKeyCommandResponse),
                DeleteApiKeyCommandResponse.ResultType.FailedApiKeyNotFound => NotFound(deleteApiKeyCommandResponse),
                DeleteApiKeyCommandResponse.ResultType.FailedToDeleteApiKey => BadRequest(deleteApiKeyCommandResponse),
                _ => throw new ArgumentOutOfRangeException(nameof(DeleteApiKeyCommandResponse.Result))
            };
        }
    }
}
