/*
 * Manages MetaDefender Core pools at api/CorePool for callers who meet the administrative policy
 * set on the class: listing pools, and adding, updating and deleting a pool. Every action checks
 * cancellation and sends one request through the injected mediator. The three actions that change
 * data then publish an audit notification holding the current user id and the command response,
 * whatever the outcome. Only after that do they map the Result enum to 200, 400 or 404. Listing
 * has no result mapping and no audit.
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
    [SwaggerTag("Manage your MetaDefender Core pools")]
    [Route("api/[controller]")]
    [ApiController]
    [Authorize(Policy = Constants.Authorization.Policies.HasAdministrativePrivileges)]
    public sealed class CorePoolController : ControllerBase
    {
        /// <summary>
        /// Used by every action both to send the command or query and to publish the audit
        /// notification.
        /// </summary>
        private readonly IMediator _mediator;

        public CorePoolController(IMediator mediator)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        /// <summary>
        /// This action has no policy of its own, but the class-level administrative policy still
        /// applies, so listing pools also needs administrative privileges.
        /// </summary>
        [HttpGet]
        [SwaggerOperation(Summary = "Fetch MetaDefender Core Pools")]
        public async Task<ActionResult<EnumerateCorePoolsQueryResponse>> EnumerateCorePools(
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var getCorePoolsQueryResponse = await _mediator
                .Send(new EnumerateCorePoolsQueryRequest(), cancellationToken).ConfigureAwait(false);

            // No Result is inspected here, so any outcome the handler reports is sent with 200.
            return Ok(getCorePoolsQueryResponse);
        }

        [HttpPost]
        [SwaggerOperation(Summary = "Add a new MetaDefender Core Pool")]
        [Authorize(Policy = Constants.Authorization.Policies.HasAdministrativePrivileges)]
        public async Task<ActionResult> AddCorePool([FromBody] AddCorePoolCommandRequest addCorePoolCommandRequest,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var addCorePoolCommandResponse = await _mediator
                .Send(addCorePoolCommandRequest, cancellationToken)
                .ConfigureAwait(false);

            // Sent after the command, so the audit carries its outcome. A failed add is audited
            // too, and an exception from publishing means no status is returned.
            await _mediator.Publish(new AddCorePoolAuditNotification
            {
                RequestUserId = this.GetCurrentUserId(),
                AuditData = addCorePoolCommandResponse
            }, cancellationToken).ConfigureAwait(false);


            return addCorePoolCommandResponse.Result switch
            {
                AddCorePoolCommandResponse.ResultType.Success => Ok(addCorePoolCommandResponse),
                AddCorePoolCommandResponse.ResultType.FailedToAddCorePool => BadRequest(addCorePoolCommandResponse),
                AddCorePoolCommandResponse.ResultType.FailedToAddCorePoolNameAlreadyExists => BadRequest(addCorePoolCommandResponse),
                _ => throw new ArgumentOutOfRangeException(nameof(AddCorePoolCommandResponse.Result))
            };
        }

        [HttpPut]
        [Authorize(Policy = Constants.Authorization.Policies.HasAdministrativePrivileges)]
        [SwaggerOperation(Summary = "Update an existing MetaDefender Core Pool")]
        public async Task<ActionResult> UpdateCorePool(
            [FromBody] UpdateCorePoolCommandRequest updateCorePoolCommandRequest,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var updateCorePoolCommandResponse = await _mediator
                .Send(updateCorePoolCommandRequest, cancellationToken)
                .ConfigureAwait(false);

            // Audits every update outcome before it is mapped, as AddCorePool does.
            await _mediator.Publish(new UpdateCorePoolAuditNotification
            {
                RequestUserId = this.GetCurrentUserId(),
                AuditData = updateCorePoolCommandResponse
            }, cancellationToken).ConfigureAwait(false);

            return updateCorePoolCommandResponse.Result switch
            {
                UpdateCorePoolCommandResponse.ResultType.Success => Ok(updateCorePoolCommandResponse),
                UpdateCorePoolCommandResponse.ResultType.FailedToUpdateCorePool => BadRequest(updateCorePoolCommandResponse),
                UpdateCorePoolCommandResponse.ResultType.FailedToUpdateCorePoolNameAlreadyExists => BadRequest(updateCorePoolCommandResponse),
                _ => throw new ArgumentOutOfRangeException(nameof(UpdateCorePoolCommandResponse.Result))
            };
        }

        /// <summary>
        /// The pool id is taken from the route; DELETE api/CorePool/7 sends Id "7".
        /// </summary>
        [HttpDelete("{id}")]
        [Authorize(Policy = Constants.Authorization.Policies.HasAdministrativePrivileges)]
        [SwaggerOperation(Summary = "Delete MetaDefender Core Pool")]
        public async Task<ActionResult> DeleteCorePoolById(string id, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var deleteCorePoolCommandResponse = await _mediator
                .Send(new DeleteCorePoolCommandRequest {Id = id}, cancellationToken)
                .ConfigureAwait(false);

            // Failed deletes, including the in-use case, are audited as well.
            await _mediator.Publish(new DeleteCorePoolAuditNotification
            {
                RequestUserId = this.GetCurrentUserId(),
                AuditData = deleteCorePoolCommandResponse,
            }, cancellationToken).ConfigureAwait(false);

            // Only a missing pool is 404. A pool still in use, a failure to remove its associated
            // servers and other failures are all 400, told apart by Result.
            return deleteCorePoolCommandResponse.Result switch
            {
                DeleteCorePoolCommandResponse.ResultType.Success => Ok(deleteCorePoolCommandResponse),
                DeleteCorePoolCommandResponse.ResultType.FailedToDeleteCorePool => BadRequest(deleteCorePoolCommandResponse),
                DeleteCorePoolCommandResponse.ResultType.FailedCorePoolIsInUse => BadRequest(deleteCorePoolCommandResponse),
                DeleteCorePoolCommandResponse.ResultType.FailedCorePoolNotFound => NotFound(deleteCorePoolCommandResponse),
                DeleteCorePoolCommandResponse.ResultType.FailedToDeleteCorePoolCouldNotRemoveAssociatedServers =>
                    BadRequest(deleteCorePoolCommandResponse),
                _ => throw new ArgumentOutOfRangeException(nameof(DeleteCorePoolCommandResponse.Result))
            };
        }
    }
}
