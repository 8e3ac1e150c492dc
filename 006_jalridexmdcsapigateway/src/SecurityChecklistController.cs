using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using jalridex.mdcs.api.gateway;
using jalridex.mdcs.license.client;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Every action requires the HasAdministrativePrivileges policy; no action overrides it.
    /// </summary>
    [Route("api/security-checklist")]
    [ApiController]
    [Authorize(Policy = "HasAdministrativePrivileges")]
    [SwaggerTag("Manage security checklist")]
    public sealed class SecurityChecklistController : ControllerBase
    {
        private readonly IAuditorFactory _auditorFactory;
        private readonly IQueryFactory _queryFactory;
        private readonly IStorageCommandFactory _storageCommandFactory;
        private readonly IMediator _mediator;

        /// <summary>
        /// All dependencies are required; a null one fails at construction, not on the first
        /// request.
        /// </summary>
        public SecurityChecklistController(IAuditorFactory auditorFactory, IQueryFactory queryFactory,
            IStorageCommandFactory storageCommandFactory, IMediator mediator)
        {
            _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
            _queryFactory = queryFactory ?? throw new ArgumentNullException(nameof(queryFactory));
            _storageCommandFactory = storageCommandFactory ?? throw new ArgumentNullException(nameof(storageCommandFactory));

            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        /// <summary>
        /// Fetch storage security checklist
        /// </summary>
        /// <param name="storageId"> The storage id for which to get the checklist</param>
        /// <response code="200">Successfully fetched storage security checklist</response>
        /// <response code="404">Could not retrieve storage security checklist because it could not be found</response>
        /// <response code="400">Storage is not of type "Amazon"</response>
        [HttpGet("{storageId}")]
        [SwaggerOperation("Fetch storage security checklist")]
        public async Task<ActionResult<GetSecurityChecklistDto>> GetSecurityChecklist(string storageId,
            CancellationToken cancellationToken = default)
        {
            // Stops before any query runs if the request was already cancelled; the token is also
            // passed on so later cancellation reaches the query.
            cancellationToken.ThrowIfCancellationRequested();

            var response = await _queryFactory.GetSecurityChecklistQuery(storageId).Execute(cancellationToken).ConfigureAwait(false);

            switch (response.Result)
            {
                case GetSecurityChecklistDto.ResultType.Success:
                    return Ok(response);
                // Both a missing checklist and a missing storage map to 404, so the caller tells
                // them apart only by the Result in the body.
                case GetSecurityChecklistDto.ResultType.FailedToGetSecurityChecklistNotFound:
                    return NotFound(response);
                case GetSecurityChecklistDto.ResultType.FailedToGetSecurityChecklistStorageNotFound:
                    return NotFound(response);
                // A storage of the wrong type is a client error, not a missing resource, hence 400
                // rather than 404.
                case GetSecurityChecklistDto.ResultType.FailedToGetSecurityChecklistStorageNotOfTypeAmazon:
                    return BadRequest(response);
                default:
                    // Any result value not listed here, such as one added to the enum later,
                    // surfaces as an exception instead of silently returning a status; each new
                    // value needs its own case.
                    throw new ArgumentOutOfRangeException(nameof(response.Result));
            }
        }

        /// <summary>
        /// Fetch security checklist details
        /// </summary>
        /// <param name="storageId"> The storage id for which to get the security checklist details</param>
        /// <response code="200">Successfully fetched security checklist details</response>
        /// <response code="400">An error occurred while retrieving the security checklist</response>
        [HttpGet("{storageId}/info")]
        [SwaggerOperation("Fetch security checklist details")]
        public async Task<ActionResult<GetSecurityChecklistInfoDto>> GetSecurityChecklistInfo(string storageId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var response = await _queryFactory.GetSecurityChecklistInfoQuery(storageId).Execute(cancellationToken).ConfigureAwait(false);

            switch (response.Result)
            {
                case GetSecurityChecklistInfoDto.ResultType.Success:
                    return Ok(response);
                case GetSecurityChecklistInfoDto.ResultType.FailedToRetrieveSecurityChecklist:
                    return BadRequest(response);
                default:
                    throw new ArgumentOutOfRangeException(nameof(response.Result));
            }
        }

        /// <summary>
        /// Update security checklist item
        /// </summary>
        /// <param name="storageId">The storage id for which to update a checklist item</param>
        /// <response code="200">Successfully updated a checklist item</response>
        /// <response code="404">Could not update checklist item because storage or checklist item could not be found</response>
        /// <response code="400">Could not update checklist item because checklist storage is not of type "Amazon" or checklist is not enabled</response>
        [HttpPut("{storageId}/item")]
        [SwaggerOperation("Update security checklist item")]
        public async Task<ActionResult<UpdateSecurityChecklistItemDto>> UpdateItem(string storageId,
            [FromBody] UpdateSecurityChecklistItemParameters updateSecurityChecklistItemParameters,
            CancellationToken cancellationToken = default)
        {
            // Checked before the command so a cancelled request makes no change and writes no
            // audit entry.
            cancellationToken.ThrowIfCancellationRequested();

            var response = await
                _storageCommandFactory.UpdateSecurityChecklistItemCommand(storageId, updateSecurityChecklistItemParameters)
                    .Execute(cancellationToken).ConfigureAwait(false);

            // The audit record is written before the result is inspected, so failed updates are
            // logged as well as successful ones; moving it into the Success branch would drop
            // failures from the audit trail.
            var auditor =
                await _auditorFactory.CreateSecurityChecklistAuditor(ControllerExtensions.GetCurrentUserId(this))
                    .ConfigureAwait(false);
            await auditor.LogUpdateSecurityChecklistItem(response, cancellationToken).ConfigureAwait(false);

            switch (response.Result)
            {
                case UpdateSecurityChecklistItemDto.ResultType.Success:
                    return Ok(response);
                case UpdateSecurityChecklistItemDto.ResultType.FailedToUpdateSecurityChecklistItemStorageNotFound:
                    return NotFound(response);
                // Wrong storage type and a disabled checklist are 400, while every "not found"
                // variant, including an item that cannot be retrieved, is 404.
                case UpdateSecurityChecklistItemDto.ResultType.FailedToUpdateSecurityChecklistItemStorageNotOfTypeAmazonS3:
                    return BadRequest(response);
                case UpdateSecurityChecklistItemDto.ResultType.FailedToUpdateSecurityChecklistItemCannotRetrieveItem:
                    return NotFound(response);
                case UpdateSecurityChecklistItemDto.ResultType.FailedToUpdateSecurityChecklistItemChecklistNotFound:
                    return NotFound(response);
                case UpdateSecurityChecklistItemDto.ResultType.FailedToUpdateSecurityChecklistItemChecklistNotEnabled:
                    return BadRequest(response);
                default:
                    throw new ArgumentOutOfRangeException(nameof(response.Result));
            }
        }

        /// <summary>
        /// Verify the security checklist for storage
        /// </summary>
        /// <param name="storageId">The storage id for which to verify the checklist</param>
        /// <response code="200">Successfully verified the checklist for storage</response>
        /// <response code="400">An error was encountered while verifying the checklist</response>
        [HttpPut("{storageId}/verify")]
        [SwaggerOperation("Verify the security checklist for storage")]
        public async Task<ActionResult<VerifySecurityChecklistCommandResponse>> VerifySecurityChecklist(string storageId, CancellationToken cancellationToken = default)
        {
            // Checked before sending, so a cancelled request neither verifies nor publishes an
            // audit notification.
            cancellationToken.ThrowIfCancellationRequested();
            // Unlike the query-factory actions, this and the following actions go through the
            // mediator, with auditing done by a published notification instead of a created
            // auditor.
            var response = await _mediator.Send(new VerifySecurityChecklistCommandRequest() { StorageId = storageId }, cancellationToken).ConfigureAwait(false);

            // Publishing happens for every outcome, not only success, so each verification attempt
            // is audited; it runs before the switch, so an audit failure surfaces as an exception
            // instead of the mapped response.
            await _mediator.Publish(new VerifySecurityChecklistNotification()
            {
                RequestUserId = ControllerExtensions.GetCurrentUserId(this),
                AuditData = response
            }, cancellationToken).ConfigureAwait(false);

            switch (response.Result)
            {
                case VerifySecurityChecklistCommandResponse.ResultType.Success:
                    return Ok(response);
                case VerifySecurityChecklistCommandResponse.ResultType.FailedToCheckStorage:
                    return BadRequest(response);
                // Both failure kinds share 400; the body's Result distinguishes them.
                case VerifySecurityChecklistCommandResponse.ResultType.Failed:
                    return BadRequest(response);
                default:
                    throw new ArgumentOutOfRangeException(nameof(response.Result));
            }
        }

        /// <summary>
        /// Enable/Disable the security checklist
        /// </summary>
        /// <response code="200">Successfully updated the security checklist for storage</response>
        /// <response code="400">Could not update the security checklist activation because the storage could not be found or is not of type "Amazon"</response>
        [HttpPatch]
        [SwaggerOperation("Enable/Disable the security checklist")]
        public async Task<ActionResult<UpdateSecurityChecklistActivationCommandResponse>> UpdateSecurityChecklistActivation([FromBody] UpdateSecurityChecklistActivationCommandRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The body is sent to the mediator as-is; no fields are checked or filled in here.
            var response = await _mediator.Send(request, cancellationToken).ConfigureAwait(false);

            // Audited for every outcome, including failures, before the result is mapped to an
            // HTTP status.
            await _mediator.Publish(new UpdateSecurityChecklistActivationAuditorNotification()
            {
                AuditData = response,
                RequestUserId = ControllerExtensions.GetCurrentUserId(this)
            }, cancellationToken).ConfigureAwait(false);

            switch (response.Result)
            {
                case UpdateSecurityChecklistActivationCommandResponse.ResultType.Success:
                    return Ok(response);
                // A storage that is missing or of the wrong type is reported as 400 here, not 404
                // as in the item update.
                case UpdateSecurityChecklistActivationCommandResponse.ResultType.FailedToCheckStorage:
                    return BadRequest(response);
                case UpdateSecurityChecklistActivationCommandResponse.ResultType.Failed:
                    return BadRequest(response);
                default:
                    throw new ArgumentOutOfRangeException(nameof(response.Result));
            }
        }

        /// <summary>
        /// Enable all security checklist items
        /// </summary>
        /// <response code="200">Successfully enabled all checklist items</response>
        /// <response code="400">Could not enable all security checklist items because storage could not found or is not of type "Amazon"</response>
        [HttpPut("{storageId}/enable-all")]
        [SwaggerOperation("Enable all security checklist items")]
        public async Task<ActionResult<EnableAllSecurityChecklistItemsCommandResponse>> EnableAllSecurityChecklistItems(string storageId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Enables every item in one command; the outcome is a single Result for the whole
            // storage, not one per item.
            var response = await _mediator.Send(new EnableAllSecurityChecklistItemsCommandRequest() { StorageId = storageId }, cancellationToken).ConfigureAwait(false);

            // Audited for every outcome, including failures; the response object itself is the
            // audit payload.
            await _mediator.Publish(new EnableAllSecurityChecklistItemsNotification()
            {
                RequestUserId = ControllerExtensions.GetCurrentUserId(this),
                AuditData = response
            }, cancellationToken).ConfigureAwait(false);

            switch (response.Result)
            {
                case EnableAllSecurityChecklistItemsCommandResponse.ResultType.Success:
                    return Ok(response);
                case EnableAllSecurityChecklistItemsCommandResponse.ResultType.FailedToCheckStorage:
                    return BadRequest(response);
                case EnableAllSecurityChecklistItemsCommandResponse.ResultType.Failed:
                    return BadRequest(response);
                default:
                    throw new ArgumentOutOfRangeException(nameof(response.Result));
            }
        }
    }
}
