using JetBrains.Annotations;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdcs.models;
using jalridex.mdcs.models;
using jalridex.mdcs.models;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Gets Information about the scans of a storage.
    /// </summary>
    [Route("api/[controller]"), ApiController]
    [SwaggerTag("Manage your scans")]
    [Authorize(Policy = "HasReadOnlyPrivileges")]
    public sealed class ScanController : ControllerBase
    {
        /// <summary>
        /// Older endpoints build queries and commands through these factories, while the newer ones
        /// go through the mediator. Both paths coexist in this controller.
        /// </summary>
        private readonly IQueryFactory _queryFactory;
        private readonly IScanCommandFactory _scanCommandFactory;
        private readonly IScanScheduleQueryFactory _scanScheduleQueryFactory;

        private readonly IMediator _mediator;

        public ScanController(IQueryFactory queryFactory,
            IScanCommandFactory scanCommandFactory,
            IScanScheduleQueryFactory scanScheduleQueryFactory,
            IMediator mediator)
        {
            // Every dependency is guarded at construction, so a misconfigured container fails when
            // the controller is created rather than on the first request that uses the missing
            // service.
            _queryFactory = queryFactory ?? throw new ArgumentNullException(nameof(queryFactory));
            _scanCommandFactory = scanCommandFactory ?? throw new ArgumentNullException(nameof(scanCommandFactory));
            _scanScheduleQueryFactory = scanScheduleQueryFactory ?? throw new ArgumentNullException(nameof(scanScheduleQueryFactory));

            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        /// <summary>
        /// Gets a scan by its id
        /// </summary>
        /// <param name="scanId">The id of the scan.</param>
        /// <returns>Information regarding the scan.</returns>
        /// <response code="200">Returns information regarding a single scan.</response>
        [HttpGet("{scanId}")]
        [SwaggerOperation("Get scan by ID")]
        public async Task<ActionResult<GetScanByIdQueryResponse>> GetScanById([NotNull] string scanId,
            CancellationToken cancellationToken = default)
        {
            // Checked before any work starts, so a request aborted while queued throws
            // OperationCanceledException and never reaches the mediator or a command.
            cancellationToken.ThrowIfCancellationRequested();

            GetScanByIdQueryResponse response = await _mediator.Send(new GetScanByIdQueryRequest { ScanId = scanId }, cancellationToken)
                .ConfigureAwait(false);

            // Each result value is mapped to exactly one HTTP status. A new value added to
            // ResultType and not listed here falls through to the discard arm and throws,
            // surfacing as a server error instead of a silent 200.
            return response.Result switch
            {
                GetScanByIdQueryResponse.ResultType.Success => Ok(response),
                GetScanByIdQueryResponse.ResultType.NotFound => NotFound(response),
                _ => throw new ArgumentOutOfRangeException(nameof(response.Result))
            };
        }

        /// <summary>
        /// Gets a scan by its id, including information regarding the previous and next scan
        /// </summary>
        /// <param name="scanId">The id of the scan.</param>
        /// <param name="scanTypesFilter">Filter the scan sequence by scan types.</param>
        /// <param name="scanStatesFilter">Filter the scan sequence by scan states.</param>
        /// <returns>Information regarding the scan.</returns>
        /// <response code="200">Returns information regarding a single scan.</response>
        [HttpGet("sequence/{scanId}")]
        [SwaggerOperation("Get scan by ID with information regarding the previous and next scan")]
        public async Task<ActionResult<GetScanByIdWithSequenceQueryResponse>> GetScanByIdWithSequence([NotNull] string scanId,
            [FromQuery] IEnumerable<ScanTypeFilter> scanTypesFilter,
            [FromQuery] IEnumerable<ScanStateFilter> scanStatesFilter,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Both filters are bound from repeated query string keys. When a filter is absent,
            // model binding gives an empty sequence, not null, and the filter object is built from
            // that.
            GetScanByIdWithSequenceQueryResponse response = await _mediator.Send(new GetScanByIdWithSequenceQueryRequest
            {
                ScanId = scanId,
                ScanSequenceFilter = new ScanSequenceFilter(scanTypesFilter, scanStatesFilter)
            }, cancellationToken)
                .ConfigureAwait(false);

            // NotFound is returned with the response body rather than empty, so the client still
            // receives the result value that explains the miss.
            return response.Result switch
            {
                GetScanByIdWithSequenceQueryResponse.ResultType.Success => Ok(response),
                GetScanByIdWithSequenceQueryResponse.ResultType.NotFound => NotFound(response),
                _ => throw new ArgumentOutOfRangeException(nameof(response.Result))
            };
        }

        /// <summary>
        /// Start a normal scan with the storage configuration.
        /// </summary>
        /// <param name="addScanParameters">Configuration for the to-be-scanned item.</param>
        /// <returns>The newly created ID of the scan if the scan is successfully started.</returns>
        /// <response code="200">Returns the ID of the scan - if scan is successfully started.</response>
        /// <response code="400">Scan parameters are faulty.</response>
        [HttpPost("start")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Start a scan")]
        public async Task<ActionResult<StartScanDto>> StartScan([NotNull, FromBody] AddScanParameters addScanParameters,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The caller's id is read before the command is built, because the factory takes it as
            // an argument for the new scan.
            string userId = this.GetCurrentUserId();

            ICommand<StartScanDto> startScanCommand = _scanCommandFactory.StartScanCommand(addScanParameters, userId);

            StartScanDto startScanResult = await startScanCommand.Execute(cancellationToken)
                .ConfigureAwait(false);

            // Only Error maps to 400. A start attempt never yields 404 here, even when the
            // referenced storage cannot be found, unless the command reports it as Error.
            return startScanResult.Result switch
            {
                StartScanDto.ResultType.Success => Ok(startScanResult),
                StartScanDto.ResultType.Error => BadRequest(startScanResult),
                _ => throw new ArgumentOutOfRangeException(nameof(startScanResult.Result))
            };
        }

        /// <summary>
        /// Gets the details of a scan that is still being processed (scanned).
        /// </summary>
        /// <param name="scanId">Scan record ID.</param>
        /// <param name="activeFileId">File ID of the currently scanned file (optional).</param>
        /// <returns>Scan record and information regarding the current progress of the active scan.</returns>
        /// <response code="200">Returns information regarding the ongoing scan.</response>
        [HttpGet("active/{scanId}/{activeFileId?}")]
        [SwaggerOperation(Tags = new[] { "Deprecated, soon to be removed" },
            Description = "(Deprecated) Get an active scan by scan ID and file ID")]
        public async Task<ActionResult<ScanDto>> GetActiveScanByIdAndActiveFieldId([NotNull] string scanId,
            [NotNull] string activeFileId, CancellationToken cancellationToken = default)
        {
            // activeFileId is an optional route segment. When it is omitted, the value passed on
            // is whatever model binding gives for a missing segment.
            cancellationToken.ThrowIfCancellationRequested();

            // No result check is made on this query. Whatever the query returns, including a
            // record describing a missing scan, is sent back as 200.
            ActiveScanDto scan = await _queryFactory.GetActiveScanByIdDtoQuery(scanId, activeFileId)
                .Execute(cancellationToken)
                .ConfigureAwait(false);

            return Ok(scan);
        }

        /// <summary>
        /// Stopping a scan
        /// </summary>
        /// <param name="scanId">The ID of the scan - used for identifying the scan.</param>
        /// <response code="200">Returns a success message - if scan successfully stopped.</response>
        [HttpPost("stop/{scanId}")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Stop a scan")]
        public async Task<ActionResult> StopScan([NotNull] string scanId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A new command is obtained from the factory on every call. The scan id is passed at
            // execution, not at construction.
            ICommandWithParams<RestResponse, string> stopScanCommand = _scanCommandFactory.StopScanCommand();
            // The RestResponse returned by the command is discarded. This endpoint answers 200
            // with a fixed success body whenever Execute returns without throwing.
            await stopScanCommand.Execute(scanId, cancellationToken)
                .ConfigureAwait(false);

            return Ok(RestResponse.Success);
        }

        /// <summary>
        /// Gets next scheduled scan for a particular storage
        /// </summary>
        ///<param name="storageId">The ID of the storage. You can use /api/Storage/all to query all storages and their IDs.</param>
        [HttpGet("scheduled/{storageId}")]
        [SwaggerOperation("Get next scheduled scan")]
        public async Task<ActionResult<ScheduledScanInfoDto>> GetNextScheduledScan([NotNull] string storageId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The schedule query comes from its own factory rather than the general query factory.
            // The result is returned as 200 without a result check.
            ScheduledScanInfoDto nextScheduledScan = await _scanScheduleQueryFactory.GetNextScheduledScanQuery(storageId)
                .Execute(cancellationToken)
                .ConfigureAwait(false);

            return Ok(nextScheduledScan);
        }

        /// <summary>
        /// Gets Real-Time scan for a particular storage.
        /// </summary>
        /// <param name="storageId">The ID of the storage. You can use /api/Storage/all to query all storages and their IDs.</param>
        [HttpGet("realtime/{storageId}")]
        [SwaggerOperation(Tags = new[] { "Deprecated, soon to be removed" },
            Description = "(Deprecated) Get Real-Time scan")]
        public async Task<ActionResult<RealTimeScanDto>> GetRealTimeProcessingScan([NotNull] string storageId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            RealTimeScanDto realTimeScan = await _queryFactory.GetRealTimeProtectionDtoQuery(storageId)
                .Execute(cancellationToken)
                .ConfigureAwait(false);

            // FailedStorageNotFound maps to 400 here but to 404 in NewGetRealTimeProcessingScan.
            // Clients of the two routes see different statuses for the same condition.
            return realTimeScan.Result switch
            {
                RealTimeScanDto.ResultType.Success => Ok(realTimeScan),
                RealTimeScanDto.ResultType.FailedStorageNotFound => BadRequest(realTimeScan),
                RealTimeScanDto.ResultType.FailedRealTimeScanNotFound => NotFound(realTimeScan),
                _ => throw new ArgumentOutOfRangeException(nameof(realTimeScan.Result))
            };
        }

        /// <summary>
        /// Count complete/finished scans by storage id
        /// </summary>
        ///<param name="storageId">The ID of the storage. You can use /api/Storage/all to query all storages and their IDs.</param>
        [HttpGet("finished/count/{storageId}"), ApiExplorerSettings(IgnoreApi = true)]
        public async Task<ActionResult<FinishedScansCountDto>> CountFinishedScans([NotNull] string storageId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Hidden from the API explorer through IgnoreApi, so this route is reachable but
            // absent from the generated Swagger document.
            FinishedScansCountDto finishedScansCount = await _queryFactory.CountFinishedScansDtoQuery(storageId)
                .Execute(cancellationToken)
                .ConfigureAwait(false);

            return Ok(finishedScansCount);
        }

        /// <summary>
        ///  Delete scans by their ids
        /// </summary>
        /// <param name="scanIds">The ID of scans. You can use /api/Scans/{storageId}?offset=offset&amp;lenght=length to query all scans and their IDs.</param>
        /// <param name="storageId">The ID of the storage. You can use /api/Storage/all to query all storages and their IDs.</param>
        [HttpDelete("{storageId}")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Delete scans")]
        public async Task<ActionResult<DeleteScansCommandResponse>> DeleteScans(
            [NotNull, FromBody] string[] scanIds,
            [NotNull] string storageId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Deletion runs first, and its full result, whether success or any failure kind,
            // becomes the audit payload. A failed deletion is therefore audited too.
            DeleteScansCommandResponse result = await _mediator.Send(new DeleteScansCommandRequest { StorageId = storageId, ScanIds = scanIds }, cancellationToken)
               .ConfigureAwait(false);

            // Trigger audit logs
            await _mediator.Publish(new DeleteScansNotification { AuditData = result, RequestUserId = this.GetCurrentUserId() }, cancellationToken)
                .ConfigureAwait(false);

            // The audit notification is published before this mapping, so every outcome here has
            // already been logged. Throwing from the discard arm still leaves that log entry in
            // place.
            return result.Result switch
            {
                DeleteScansCommandResponse.ResultType.Success => Ok(result),
                DeleteScansCommandResponse.ResultType.Failed => BadRequest(result),
                DeleteScansCommandResponse.ResultType.FailedToDeleteFiles => BadRequest(result),
                DeleteScansCommandResponse.ResultType.FailedInvalidListOfIds => BadRequest(result),
                DeleteScansCommandResponse.ResultType.FailedToFilterInstantScheduledAndRtpScans => BadRequest(result),
                _ => throw new ArgumentOutOfRangeException(nameof(result.Result))
            };
        }

        /// <summary>
        /// Gets last completed scan for a particular storage.
        /// </summary>
        /// <param name="storageId">The ID of the storage. You can use /api/Storage/all to query all storages and their IDs.</param>
        [HttpGet("last_completed/{storageId}")]
        [SwaggerOperation(Tags = new[] { "Deprecated, soon to be removed" },
            Description = "(Deprecated) Fetch last completed scan")]
        public async Task<ActionResult<ScanDto>> GetLastCompletedScan([NotNull] string storageId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Returned as 200 without inspecting the result. How a storage with no completed scan
            // is represented depends on the query.
            ScanDto scan = await _queryFactory.GetLastCompletedScanQuery(storageId)
                .Execute(cancellationToken)
                .ConfigureAwait(false);

            return Ok(scan);
        }

        /// <summary>
        /// Gets last completed scan with rationale for a particular storage.
        /// </summary>
        [HttpGet("new_last_completed/{storageId}"), ApiExplorerSettings(IgnoreApi = true)]
        public async Task<ActionResult<GetLastCompletedScanQueryResponse>> NewGetLastCompletedScan([NotNull] string storageId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            GetLastCompletedScanQueryResponse response = await _mediator.Send(new GetLastCompletedScanQueryRequest { StorageId = storageId }, cancellationToken)
                .ConfigureAwait(false);

            // Success is the only listed result. Any other value from the handler throws and
            // becomes a server error rather than a 4xx response.
            return response.Result switch
            {
                GetLastCompletedScanQueryResponse.ResultType.Success => Ok(response),
                _ => throw new ArgumentOutOfRangeException(nameof(response.Result))
            };
        }

        /// <summary>
        /// Gets the details of a scan that is still being processed (scanned).
        /// </summary>
        /// <param name="scanId">Scan record ID.</param>
        /// <param name="activeFileId">File ID of the currently scanned file (optional).</param>
        /// <returns>Scan record and information regarding the current progress of the active scan with rationale.</returns>
        [HttpGet("new_active/{scanId}/{activeFileId?}"), ApiExplorerSettings(IgnoreApi = true)]
        public async Task<ActionResult<GetActiveScanQueryResponse>> NewGetActiveScanByIdAndActiveFieldId([NotNull] string scanId,
            string activeFileId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Unlike the older active-scan route, a missing activeFileId is passed through as is,
            // and the handler's NotFound result becomes 404.
            GetActiveScanQueryResponse response = await _mediator.Send(new GetActiveScanQueryRequest { ScanId = scanId, ActiveFileId = activeFileId }, cancellationToken)
                .ConfigureAwait(false);

            return response.Result switch
            {
                GetActiveScanQueryResponse.ResultType.Success => Ok(response),
                GetActiveScanQueryResponse.ResultType.NotFound => NotFound(response),
                _ => throw new ArgumentOutOfRangeException(nameof(response.Result))
            };
        }

        /// <summary>
        /// Gets Real-Time scan with rationale for a particular storage.
        /// </summary>
        /// <param name="storageId">The ID of the storage. You can use /api/Storage/all to query all storages and their IDs.</param>
        [HttpGet("new_realtime/{storageId}"), ApiExplorerSettings(IgnoreApi = true)]
        public async Task<ActionResult<GetRealTimeProcessingScanQueryResponse>> NewGetRealTimeProcessingScan([NotNull] string storageId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            GetRealTimeProcessingScanQueryResponse realTimeScan = await _mediator.Send(new GetRealTimeProcessingScanQueryRequest { StorageId = storageId }, cancellationToken)
                .ConfigureAwait(false);

            // Both not-found kinds map to 404. The body's result value tells a missing storage
            // apart from a storage without a real-time scan.
            return realTimeScan.Result switch
            {
                GetRealTimeProcessingScanQueryResponse.ResultType.Success => Ok(realTimeScan),
                GetRealTimeProcessingScanQueryResponse.ResultType.FailedStorageNotFound => NotFound(realTimeScan),
                GetRealTimeProcessingScanQueryResponse.ResultType.FailedRealTimeScanNotFound => NotFound(realTimeScan),
                _ => throw new ArgumentOutOfRangeException(nameof(realTimeScan.Result))
            };
        }
    }
}
