/*
 * Exposes an HTTP API for listing, reading, adding, updating and deleting MetaDefender Core server
 * entries. Reads build a query through the query factory, run it with the request's cancellation
 * token and return its result with 200. Writes go through their own pipeline and then publish an
 * audit notification through MediatR, carrying the pipeline's response and the caller's user id.
 * Only after that is the response's result type mapped to a status code. Add and update share one
 * mapping helper because both pipelines return the same response type.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using MediatR;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;

using jalridex.mdcs.data.layer;


namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// The read-only policy here applies to every action. Actions that also carry the
    /// administrative policy must satisfy both, since ASP.NET Core combines stacked Authorize
    /// attributes.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [Authorize(Policy = "HasReadOnlyPrivileges")]
    [SwaggerTag("Manage your MetaDefender Core(s)")]
    public sealed class MetaDefenderCoreController : ControllerBase
    {
        /// <summary>
        /// Creates a fresh query object for each read, and the caller executes it right away with
        /// the request's token.
        /// </summary>
        private readonly IQueryFactory _queryFactory;
        private readonly IAddMetaDefenderCorePipeline _addMetadefenderCorePipeline;
        private readonly IUpdateMetaDefenderCorePipeline _updateMetadefenderCorePipeline;
        private readonly IDeleteMetaDefenderCorePipeline _deleteMetadefenderCorePipeline;
        /// <summary>
        /// Used only to publish audit notifications after each write. The write itself runs in the
        /// pipelines.
        /// </summary>
        private readonly IMediator _mediator;

        /// <summary>
        /// Every dependency is required. A null argument fails construction at once, naming the
        /// parameter, instead of failing later on first use.
        /// </summary>
        public MetaDefenderCoreController(IQueryFactory queryFactory, IMediator mediator, IAddMetaDefenderCorePipeline addMetadefenderCorePipeline, IUpdateMetaDefenderCorePipeline updateMetadefenderCorePipeline, IDeleteMetaDefenderCorePipeline deleteMetadefenderCorePipeline)
        {
            _queryFactory = queryFactory ?? throw new ArgumentNullException(nameof(queryFactory));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _addMetadefenderCorePipeline = addMetadefenderCorePipeline ?? throw new ArgumentNullException(nameof(addMetadefenderCorePipeline));
            _updateMetadefenderCorePipeline = updateMetadefenderCorePipeline ?? throw new ArgumentNullException(nameof(updateMetadefenderCorePipeline));
            _deleteMetadefenderCorePipeline = deleteMetadefenderCorePipeline ?? throw new ArgumentNullException(nameof(deleteMetadefenderCorePipeline));
        }
        /// <summary>
        /// Get enumarated MetaDefender Core servers 
        /// </summary>
        [HttpGet]
        [SwaggerOperation("Fetch MetaDefender Core servers")]
        public async Task<ActionResult<EnumerateMetaDefenderCoreServersDto>> EnumerateMetaDefenderCoreServers([FromQuery(Name = "corePoolId")] string corePoolId, CancellationToken cancellationToken = default)
        {
            // Stops before any query is built if the client has already cancelled.
            cancellationToken.ThrowIfCancellationRequested();

            // corePoolId is passed through unchecked. If the query-string key is absent, the query
            // receives null.
            var result = await _queryFactory.EnumerateMetaDefenderCoreServersDtoQuery(corePoolId).Execute(cancellationToken).ConfigureAwait(false);

            return Ok(result);
        }
        
        /// <summary>
        /// Get a MetaDefender Core Server by its ID 
        /// </summary>
        [HttpGet("{metaDefenderId}")]
        [SwaggerOperation("Get MetaDefender Core server by ID")]
        public async Task<ActionResult<MetaDefenderCoreDto>> GetMetaDefenderCoreServerById(string metaDefenderId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The controller does no not-found check of its own and wraps whatever the query
            // returns in Ok.
            var result = await _queryFactory.GetMetaDefenderCoreServerDtoQuery(metaDefenderId).Execute(cancellationToken).ConfigureAwait(false);

            return Ok(result);
        }

        /// <summary>
        /// Add a new MetaDefender Core server 
        /// </summary>
        [HttpPost]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Add a new MetaDefender Core Server")]
        public async Task<ActionResult> AddMetaDefenderCoreServer([FromBody] AddMetaDefenderCoreCommandRequest addMetadefenderCoreCommandRequest, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Expected failures such as a duplicate core or invalid settings come back as a result
            // type rather than an exception, so the outcome is inspected below.
            var result = await _addMetadefenderCorePipeline.Handle(addMetadefenderCoreCommandRequest, cancellationToken).ConfigureAwait(false);

            // The audit is published for every outcome, failures included, and before the HTTP
            // result is built. If publishing throws, the client gets no mapped response even
            // though the add may already have taken effect.
            await _mediator.Publish(new AddMetaDefenderCoreAuditNotification() { AuditData = result, RequestUserId = this.GetCurrentUserId() }, cancellationToken).ConfigureAwait(false);

            return HandleAddOrUpdateResponse(result);
        }

        /// <summary>
        /// Delete a MetaDefender Core Server
        /// </summary>
        [HttpDelete("{metaDefenderId}")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Delete MetaDefender Core server")]
        public async Task<ActionResult> DeleteMetaDefenderCoreServerById(string metaDefenderId, CancellationToken cancellationToken = default)
        {
            // The route id is wrapped in a command so the delete follows the same
            // pipeline-then-audit sequence as add and update.
            var deleteMetadefenderCoreCommandRequest = new DeleteMetaDefenderCoreCommandRequest
            {
                MetaDefenderCoreId = metaDefenderId
            };

            var restResponse = await _deleteMetadefenderCorePipeline.Handle(deleteMetadefenderCoreCommandRequest, cancellationToken).ConfigureAwait(false);

            // As with add and update, failed deletes are audited too, because publishing happens
            // before the result is inspected.
            await _mediator.Publish(new DeleteMetaDefenderCoreAuditNotification() { RequestUserId = this.GetCurrentUserId(), AuditData = restResponse }, cancellationToken).ConfigureAwait(false);

            // A missing server or pool maps to 404, and a refusal such as removing the last core
            // of a pool maps to 400. Any result type not listed here throws, so a new enum value
            // must also be added to this switch.
            return restResponse.Result switch
            {
                DeleteMetaDefenderCoreCommandResponse.ResultType.Success => Ok(restResponse),
                DeleteMetaDefenderCoreCommandResponse.ResultType.FailedToDeleteMetaDefenderCoreServer => BadRequest(restResponse),
                DeleteMetaDefenderCoreCommandResponse.ResultType.FailedMetadefenderCoreNotFound => NotFound(restResponse),
                DeleteMetaDefenderCoreCommandResponse.ResultType.FailedCorePoolNotFound => NotFound(restResponse),
                DeleteMetaDefenderCoreCommandResponse.ResultType.FailedLastMdCoreFromPool => BadRequest(restResponse),
                _ => throw new ArgumentOutOfRangeException(nameof(restResponse.Result))
            };
        }

        /// <summary>
        /// Update a MetaDefender Core Server
        /// </summary>
        [HttpPut]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Update MetaDefender Core server")]
        public async Task<ActionResult> UpdateMetaDefenderCoreServer([FromBody] UpdateMetaDefenderCoreCommandRequest updateMetadefenderCoreCommandRequest, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var result = await _updateMetadefenderCorePipeline.Handle(updateMetadefenderCoreCommandRequest, cancellationToken).ConfigureAwait(false);

            // Uses a separate notification type so the audit can tell updates from adds, even
            // though both carry the same response type.
            await _mediator.Publish(new UpdateMetaDefenderCoreAuditNotification() { AuditData = result, RequestUserId = this.GetCurrentUserId() }, cancellationToken).ConfigureAwait(false);

            return HandleAddOrUpdateResponse(result);
        }

        /// <summary>
        /// Success and Unchanged both answer 200, so an update that changes nothing is not treated
        /// as an error. Every listed failure, a missing rule included, answers 400, and an unlisted
        /// result type throws ArgumentOutOfRangeException.
        /// </summary>
        private ActionResult HandleAddOrUpdateResponse(AddOrUpdateMetaDefenderCoreCommandResponse result)
        {
            return result.Result switch
            {
                AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.Success => Ok(result),
                AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.Unchanged => Ok(result),
                AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.FailedDuplicateCore => BadRequest(result),
                AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.FailedSettingsInvalid => BadRequest(result),
                AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.FailedMetaDefenderRuleNotFound => BadRequest(result),
                AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.FailedMetaDefenderCoreError => BadRequest(result),                
                _ => throw new ArgumentOutOfRangeException(nameof(result.Result))
            };
        }
    }
}
