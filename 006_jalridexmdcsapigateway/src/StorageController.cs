/*
 * Exposes storage management over HTTP under api/Storage: listing and fetching storages, their
 * users and locations, adding and updating storages of several provider kinds, editing scan
 * configuration, managing scan schedules, and deleting storages. Each action turns route, query or
 * body input into a request object. It hands that object to an injected pipeline, query or command
 * factory, or the mediator, and maps the returned result enum onto an HTTP status, with the result
 * object as the body. Storage add, update and delete actions and the scan-config action write an
 * audit entry for the current user once their work has run. Successful storage updates and deletes
 * then run a follow-up command that adjusts other storages.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using jalridex.mdcs.data.layer;
using Swashbuckle.AspNetCore.Annotations;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// The class-level read-only policy applies to every action. ASP.NET Core combines it with any
    /// action-level Authorize attribute, so the administrative actions must satisfy both policies.
    /// Actions without their own attribute need only the read-only policy: EnumerateStorages,
    /// GetStorageById, EnumerateScanSchedules and GetScanSchedulesCount. [ApiController] turns
    /// model-binding and validation failures into automatic 400 responses before an action body
    /// runs. It also infers body binding for complex parameters that carry no source attribute.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [Authorize(Policy = "HasReadOnlyPrivileges")]
    [SwaggerTag("Manage your storages")]
    public sealed class StorageController : ControllerBase
    {
        /// <summary>
        /// Add, update and delete storage requests go through these pipelines, which take a command
        /// request and return a typed response. The factory fields below produce query or command
        /// objects whose Execute call does the actual work.
        /// </summary>
        private readonly IAddStoragePipeline _addStoragePipeline;
        private readonly IUpdateStoragePipeline _updateStoragePipeline;
        private readonly IDeleteStoragePipeline _deleteStoragePipeline;
        private readonly IQueryFactory _queryFactory;
        private readonly IScanCommandFactory _scanCommandFactory;
        /// <summary>
        /// Creates a storage auditor bound to the calling user's id. Every audited action asks for
        /// a fresh one per call.
        /// </summary>
        private readonly IAuditorFactory _auditorFactory;
        private readonly IScanScheduleCommandFactory _scanScheduleCommandFactory;
        private readonly IScanScheduleQueryFactory _scanScheduleQueryFactory;
        private readonly IUpdateOtherStoragesCommandFactory _updateOtherStoragesCommandFactory;
        /// <summary>
        /// Used only by DeleteScanSchedules, which dispatches its request through MediatR instead
        /// of a factory or pipeline.
        /// </summary>
        private readonly IMediator _mediator;

        /// <summary>
        /// Every dependency is null-checked, so a missing registration fails at controller
        /// activation with the parameter name rather than later inside an action.
        /// </summary>
        public StorageController(IAddStoragePipeline addStoragePipeline, IUpdateStoragePipeline updateStoragePipeline,
            IQueryFactory queryFactory, IScanCommandFactory scanCommandFactory, IAuditorFactory auditorFactory,
            IScanScheduleCommandFactory scanScheduleCommandFactory,
            IScanScheduleQueryFactory scanScheduleQueryFactory,
            IUpdateOtherStoragesCommandFactory updateOtherStoragesCommandFactory,
            IMediator mediator, IDeleteStoragePipeline deleteStoragePipeline)
        {
            _addStoragePipeline = addStoragePipeline ?? throw new ArgumentNullException(nameof(addStoragePipeline));
            _deleteStoragePipeline =
                deleteStoragePipeline ?? throw new ArgumentNullException(nameof(deleteStoragePipeline));
            _updateStoragePipeline =
                updateStoragePipeline ?? throw new ArgumentNullException(nameof(updateStoragePipeline));
            _queryFactory = queryFactory ?? throw new ArgumentNullException(nameof(queryFactory));
            _scanCommandFactory = scanCommandFactory ?? throw new ArgumentNullException(nameof(scanCommandFactory));
            _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
            _scanScheduleCommandFactory = scanScheduleCommandFactory ??
                                          throw new ArgumentNullException(nameof(scanScheduleCommandFactory));
            _scanScheduleQueryFactory = scanScheduleQueryFactory ??
                                        throw new ArgumentNullException(nameof(scanScheduleQueryFactory));
            _updateOtherStoragesCommandFactory = updateOtherStoragesCommandFactory ??
                                                 throw new ArgumentNullException(nameof(updateOtherStoragesCommandFactory));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        /// <summary>
        /// GET api/Storage/all. The query result is returned with 200 as is; there is no not-found
        /// or error branch here.
        /// </summary>
        [HttpGet("all")]
        [SwaggerOperation("Fetch all storages")]
        public async Task<ActionResult<EnumerateStoragesDto>> EnumerateStorages(
            CancellationToken cancellationToken = default)
        {
            // An already-cancelled request throws OperationCanceledException here before any query
            // is built. Every action starts with this same check.
            cancellationToken.ThrowIfCancellationRequested();

            // Outputs method
            var result = await _queryFactory.EnumerateStoragesDtoQuery().Execute(cancellationToken)
                .ConfigureAwait(false);

            return Ok(result);
        }

        /// <summary>
        /// Literal route segments outrank parameters in ASP.NET Core routing, so GET
        /// api/Storage/all reaches EnumerateStorages rather than being treated as a storage id
        /// here.
        /// </summary>
        [HttpGet("{storageId}")]
        [SwaggerOperation("Fetch storage by ID")]
        public async Task<ActionResult<StorageDto>> GetStorageById(string storageId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Outputs method
            StorageDto? result = await _queryFactory.GetStorageDtoQuery(storageId).Execute(cancellationToken)
                .ConfigureAwait(false);

            // A null result means the query found no storage with this id; it yields a 404 with an
            // empty body.
            if (result == null)
            {
                return NotFound();
            }

            return Ok(result);
        }

        /// <summary>
        /// A two-segment path ending in the literal "users" lands here rather than in
        /// RetrieveUserNameFromStorage, whose second segment is a parameter. The optional filter
        /// comes from the query string and is passed on as null when absent.
        /// </summary>
        [HttpGet("{storageId}/users")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Fetch storage users")]
        public async Task<ActionResult<EnumerateStorageUsersDto>> EnumerateStorageUsers(string storageId, [FromQuery(Name = "filter")] string? filter, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Outputs method
            EnumerateStorageUsersDto result = await _queryFactory.EnumerateStorageUsersQuery(storageId, filter).Execute(cancellationToken).ConfigureAwait(false);

            // Each result kind picks a status while the DTO is still sent as the body, so clients
            // get the result code even on 400 or 500. An unmapped value throws instead of
            // producing a response.
            return result.Result switch
            {
                EnumerateStorageUsersDto.ResultType.Success => Ok(result),
                EnumerateStorageUsersDto.ResultType.NotFound => NotFound(result),
                EnumerateStorageUsersDto.ResultType.UsersNotAvailableForStorage => BadRequest(result),
                EnumerateStorageUsersDto.ResultType.ErrorRequestingStorageUsers =>
                    StatusCode(StatusCodes.Status500InternalServerError, result),
                _ => throw new ArgumentOutOfRangeException("Result"),
            };
        }

        /// <summary>
        /// Same shape as EnumerateStorageUsers: the literal "locations" segment wins over
        /// RetrieveUserNameFromStorage's {userId}, and a missing filter is passed as null.
        /// </summary>
        [HttpGet("{storageId}/locations")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Fetch storage locations")]
        public async Task<ActionResult<EnumerateStorageLocationsDto>> EnumerateStorageLocations(
            string storageId, [FromQuery(Name = "filter")] string? filter,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Outputs method
            EnumerateStorageLocationsDto result =
                await _queryFactory.EnumerateStorageLocationsQuery(storageId, filter).Execute(cancellationToken)
                    .ConfigureAwait(false);

            // Storages that cannot list locations give 400, while a failure while requesting them
            // gives 500 with the DTO as the body.
            return result.Result switch
            {
                EnumerateStorageLocationsDto.ResultType.Success => Ok(result),
                EnumerateStorageLocationsDto.ResultType.NotFound => NotFound(result),
                EnumerateStorageLocationsDto.ResultType.LocationsNotAvailableForStorage => BadRequest(result),
                EnumerateStorageLocationsDto.ResultType.ErrorRequestingStorageLocations => StatusCode(
                    StatusCodes.Status500InternalServerError, result),
                _ => throw new ArgumentOutOfRangeException("Result"),
            };
        }

        // AMAZON S3
        [HttpPost("amazons3")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Add an Amazon S3 storage")]
        public async Task<ActionResult<AddStorageCommandResponse>> AddAmazonS3Storage(
            [FromBody] AwsStorageParameters awsStorageParameters, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // An empty or whitespace ServiceUrl is accepted and left to the pipeline. Anything
            // else must parse as an absolute URI: a bare host name with no scheme fails and
            // returns 400 with this message key. This early return happens before the pipeline
            // runs, so nothing is audited for it.
            if (!string.IsNullOrWhiteSpace(awsStorageParameters.ServiceUrl) &&
                !Uri.TryCreate(awsStorageParameters.ServiceUrl, UriKind.Absolute, out _))
            {
                return BadRequest("REST_API_MSG_STORAGE_SERVICE_URL_INVALID");
            }

            // Every add action uses the same add pipeline; the concrete request type carries the
            // provider kind and its parameters.
            var commandRequest = new AddAwsStorageCommandRequest() { StorageParameters = awsStorageParameters };
            // The pipeline's response, success or failure, goes to LogAndHandleResult, which
            // audits it before mapping it to a status.
            AddStorageCommandResponse resultAddStorageAwsDto =
                await _addStoragePipeline.Handle(commandRequest, cancellationToken).ConfigureAwait(false);
            // Outputs method
            return await LogAndHandleResult(resultAddStorageAwsDto, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The storage id comes from the route and the new settings from the JSON body. The
        /// ServiceUrl rule is the same as in AddAmazonS3Storage.
        /// </summary>
        [HttpPatch("amazons3/{storageId}")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Update an Amazon S3 storage")]
        public async Task<ActionResult<UpdateStorageCommandResponse>> UpdateAmazonS3Storage(
            [FromBody] AwsStorageParameters awsStorageParameters, string storageId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // As when adding: a blank URL passes, a non-absolute one returns 400 without reaching
            // the pipeline or the auditor.
            if (!string.IsNullOrWhiteSpace(awsStorageParameters.ServiceUrl) &&
                !Uri.TryCreate(awsStorageParameters.ServiceUrl, UriKind.Absolute, out _))
            {
                return BadRequest("REST_API_MSG_STORAGE_SERVICE_URL_INVALID");
            }

            // The update request pairs the route id with the new parameters.
            // LogAndHandleUpdateResult later uses the response's old and new storage to adjust
            // other storages.
            var commandRequest = new UpdateAwsStorageCommandRequest()
                { StorageId = storageId, StorageParameters = awsStorageParameters };
            UpdateStorageCommandResponse resultUpdateStorageAwsDto =
                await _updateStoragePipeline.Handle(commandRequest, cancellationToken).ConfigureAwait(false);
            // Outputs method
            return await LogAndHandleUpdateResult(resultUpdateStorageAwsDto, cancellationToken).ConfigureAwait(false);
        }

        // ONEDRIVE
        [HttpPost("onedrive")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Add an One Drive storage")]
        public async Task<ActionResult<AddStorageCommandResponse>> AddOneDriveStorage(
            [FromBody] OneDriveStorageParameters oneDriveStorageParameters,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // OneDrive parameters get no extra checks here; everything beyond JSON binding and
            // model validation is left to the add pipeline.
            var commandRequest = new AddOneDriveStorageCommandRequest()
                { StorageParameters = oneDriveStorageParameters };

            AddStorageCommandResponse resultAddStorageCommandResponse =
                await _addStoragePipeline.Handle(commandRequest, cancellationToken).ConfigureAwait(false);
            // Outputs method
            return await LogAndHandleResult(resultAddStorageCommandResponse, cancellationToken).ConfigureAwait(false);
        }

        [HttpPatch("onedrive/{storageId}")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Update an One Drive storage")]
        public async Task<ActionResult<UpdateStorageCommandResponse>> UpdateOneDriveStorage(
            [FromBody] OneDriveStorageParameters oneDriveStorageParameters, string storageId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Unlike the Amazon S3 update, no field is checked before the update pipeline runs.
            var commandRequest = new UpdateOneDriveStorageCommandRequest()
                { StorageId = storageId, StorageParameters = oneDriveStorageParameters };

            UpdateStorageCommandResponse resultUpdateStorageCommandResponse =
                await _updateStoragePipeline.Handle(commandRequest, cancellationToken).ConfigureAwait(false);
            // Outputs method
            return await LogAndHandleUpdateResult(resultUpdateStorageCommandResponse, cancellationToken)
                .ConfigureAwait(false);
        }

        // BOX
        [HttpPost("box")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Add a Box storage")]
        public async Task<ActionResult<AddStorageCommandResponse>> AddBoxStorage(
            [FromForm] BoxStorageParameters boxStorageParameters, CancellationToken cancellationToken = default)
        {
            // Box parameters are bound with [FromForm], so this endpoint and its update
            // counterpart expect form-encoded or multipart fields, not a JSON body like the other
            // providers.
            cancellationToken.ThrowIfCancellationRequested();

            // Apart from how its input is bound, Box follows the same add flow: pipeline, audit,
            // then status mapping.
            var commandRequest = new AddBoxStorageCommandRequest() { StorageParameters = boxStorageParameters };
            AddStorageCommandResponse resultAddStorageCommandResponse =
                await _addStoragePipeline.Handle(commandRequest, cancellationToken).ConfigureAwait(false);

            // Outputs method
            return await LogAndHandleResult(resultAddStorageCommandResponse, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The id still comes from the route, while the Box settings come from form fields.
        /// </summary>
        [HttpPatch("box/{storageId}")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Update a Box storage")]
        public async Task<ActionResult<UpdateStorageCommandResponse>> UpdateBoxStorage(
            [FromForm] BoxStorageParameters boxStorageParameters, string storageId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var commandRequest = new UpdateBoxStorageCommandRequest()
                { StorageId = storageId, StorageParameters = boxStorageParameters };

            UpdateStorageCommandResponse resultUpdateStorageBoxCommandResponse =
                await _updateStoragePipeline.Handle(commandRequest, cancellationToken).ConfigureAwait(false);
            // Outputs method
            return await LogAndHandleUpdateResult(resultUpdateStorageBoxCommandResponse, cancellationToken)
                .ConfigureAwait(false);
        }

        // DELL ISILON / SMB COMPATIBLE / AZURE FILES
        [HttpPost("smb")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Add Dell Isilon/SMB Compatibile/Azure Files storage")]
        public async Task<ActionResult<AddStorageCommandResponse>> AddSmbStorage(
            [FromBody] SmbStorageParameters smbStorageParameters, CancellationToken cancellationToken = default)
        {
            // One SMB route and request type cover Dell Isilon, SMB-compatible and Azure Files
            // storages; the parameters object carries whatever distinguishes them.
            cancellationToken.ThrowIfCancellationRequested();

            var commandRequest = new AddSmbStorageCommandRequest() { StorageParameters = smbStorageParameters };
            AddStorageCommandResponse resultAddStorageCommandResponse =
                await _addStoragePipeline.Handle(commandRequest, cancellationToken).ConfigureAwait(false);
            // Outputs method
            return await LogAndHandleResult(resultAddStorageCommandResponse, cancellationToken).ConfigureAwait(false);
        }

        [HttpPatch("smb/{storageId}")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Update a Dell Isilon/SMB Compatibile/Azure Files storage")]
        public async Task<ActionResult<UpdateStorageCommandResponse>> UpdateSmbStorage(
            [FromBody] SmbStorageParameters smbStorageParameters, string storageId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The update goes through the shared update pipeline, so a storage id of another kind
            // can yield FailedWrongStorageType, which maps to 400.
            var commandRequest = new UpdateSmbStorageCommandRequest()
                { StorageId = storageId, StorageParameters = smbStorageParameters };
            UpdateStorageCommandResponse resultUpdateStorageSmbCommandResponse =
                await _updateStoragePipeline.Handle(commandRequest, cancellationToken).ConfigureAwait(false);
            // Outputs method
            return await LogAndHandleUpdateResult(resultUpdateStorageSmbCommandResponse, cancellationToken)
                .ConfigureAwait(false);
        }

        // AZURE BLOB
        [HttpPost("azureblob")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Add an Azure Blob storage")]
        public async Task<ActionResult<AddStorageCommandResponse>> AddAzureBlobStorage(
            [FromBody] AzureBlobStorageParameters azureBlobStorageParameters,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The Azure Blob parameters are passed unchanged to the shared add pipeline; no field
            // is checked here.
            var commandRequest = new AddAzureBlobStorageCommandRequest()
                { StorageParameters = azureBlobStorageParameters };
            AddStorageCommandResponse resultAddStorageAzureBlobCommandResponse =
                await _addStoragePipeline.Handle(commandRequest, cancellationToken).ConfigureAwait(false);
            // Outputs method
            return await LogAndHandleResult(resultAddStorageAzureBlobCommandResponse, cancellationToken)
                .ConfigureAwait(false);
        }

        [HttpPatch("azureblob/{storageId}")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Update an Azure Blob storage")]
        public async Task<ActionResult<UpdateStorageCommandResponse>> UpdateAzureBlobStorage(
            [FromBody] AzureBlobStorageParameters azureBlobStorageParameters, string storageId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // As with the other providers, the follow-up on other storages runs only when the
            // update succeeds.
            var commandRequest = new UpdateAzureBlobStorageCommandRequest()
                { StorageId = storageId, StorageParameters = azureBlobStorageParameters };
            UpdateStorageCommandResponse resultUpdateStorageAzureBlobCommandResponse =
                await _updateStoragePipeline.Handle(commandRequest, cancellationToken).ConfigureAwait(false);
            // Outputs method
            return await LogAndHandleUpdateResult(resultUpdateStorageAzureBlobCommandResponse, cancellationToken)
                .ConfigureAwait(false);
        }

        // UPDATE SCAN CONFIGURATION
        [HttpPatch("{storageId}/scan_config")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Update scan configuration")]
        public async Task<ActionResult> UpdateScanConfig([FromBody] UpdateScanConfigParameters editScanConfigParameters,
            string storageId, CancellationToken cancellationToken = default)
        {
            // Scan configuration bundles three independent outcome fields in one DTO. The checks
            // below read them in a fixed order and return on the first one that is set.
            cancellationToken.ThrowIfCancellationRequested();

            // Outputs method
            UpdateScanConfigDto resultUpdateScanConfigDto = await _scanCommandFactory
                .UpdateScanConfigCommand(editScanConfigParameters, storageId)
                .Execute(cancellationToken).ConfigureAwait(false);

            // The audit entry is written before any status is chosen, so failed outcomes are
            // logged as well as successful ones.
            IStorageAuditor storageAuditor =
                await _auditorFactory.CreateStorageAuditor(this.GetCurrentUserId()).ConfigureAwait(false);
            await storageAuditor.LogScanConfigStatus(resultUpdateScanConfigDto, cancellationToken)
                .ConfigureAwait(false);

            // UpdateScanConfigResult takes precedence: when it is set, the file-tagging and
            // remediation fields are not inspected, even if they are also set.
            if (resultUpdateScanConfigDto.UpdateScanConfigResult != null)
            {
                return resultUpdateScanConfigDto.UpdateScanConfigResult switch
                {
                    UpdateScanConfigDto.UpdateScanConfigResultType.Success => Ok(resultUpdateScanConfigDto),
                    UpdateScanConfigDto.UpdateScanConfigResultType.FailedStorageNotFound =>
                        NotFound(resultUpdateScanConfigDto),
                    UpdateScanConfigDto.UpdateScanConfigResultType.FailedToUpdateStorage => BadRequest(
                        resultUpdateScanConfigDto),
                    _ => throw new ArgumentOutOfRangeException("UpdateScanConfigResult"),
                };
            }

            // Reached only when UpdateScanConfigResult is null. Both tagging failures, no tag
            // enabled and duplicate keys, give 400.
            if (resultUpdateScanConfigDto.FileTaggingResult != null)
            {
                return resultUpdateScanConfigDto.FileTaggingResult switch
                {
                    UpdateScanConfigDto.FileTaggingResultType.FailedAtLeastOneTagShouldBeEnabled => BadRequest(
                        resultUpdateScanConfigDto),
                    UpdateScanConfigDto.FileTaggingResultType.FailedDuplicateKeys => BadRequest(
                        resultUpdateScanConfigDto),
                    _ => throw new ArgumentOutOfRangeException("FileTaggingResult"),
                };
            }

            // Here FailedStorageNotFound maps to 400, whereas the same-named
            // UpdateScanConfigResult value above maps to 404.
            if (resultUpdateScanConfigDto.MoveDeleteRemediationResult != null)
            {
                return resultUpdateScanConfigDto.MoveDeleteRemediationResult switch
                {
                    UpdateScanConfigDto.MoveDeleteRemediationResultType.FailedStorageNotFound => BadRequest(
                        resultUpdateScanConfigDto),
                    UpdateScanConfigDto.MoveDeleteRemediationResultType.FailedToUpdateStorage => BadRequest(
                        resultUpdateScanConfigDto),
                    UpdateScanConfigDto.MoveDeleteRemediationResultType.FailedSameLocation => BadRequest(
                        resultUpdateScanConfigDto),
                    _ => throw new ArgumentOutOfRangeException("MoveDeleteRemediationResult"),
                };
            }

            // When none of the three outcome fields is set, the request is answered with 400 and
            // the DTO.
            return BadRequest(resultUpdateScanConfigDto);
        }

        // ADD SCAN SCHEDULE
        [HttpPut("{storageId}/scan_schedule")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Add a scan schedule")]
        public async Task<ActionResult> AddScanSchedule(AddScanScheduleParameters addScanScheduleParameters,
            string storageId, CancellationToken cancellationToken = default)
        {
            // The parameters object has no source attribute, so [ApiController] binds this complex
            // type from the request body.
            cancellationToken.ThrowIfCancellationRequested();

            // Only adding a schedule passes the caller's id on to the command; UpdateScanSchedule
            // does not.
            string userId = this.GetCurrentUserId();
            // Outputs method
            RestResponse result = await _scanScheduleCommandFactory
                .AddScanScheduleCommand(addScanScheduleParameters, storageId, userId).Execute(cancellationToken)
                .ConfigureAwait(false);

            // Whatever the command reports inside RestResponse, the action answers 200; any
            // failure is visible only in the body.
            return Ok(result);
        }

        // UPDATE SCAN SCHEDULE
        [HttpPut("scan_schedule/update/{storageId}")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Update a scan schedule")]
        public async Task<ActionResult> UpdateScanSchedule(UpdateScanScheduleParameters updateScanScheduleParameters,
            string storageId, CancellationToken cancellationToken = default)
        {
            // The schedule to change is identified through the parameters and storage id; the
            // current user is not consulted.
            cancellationToken.ThrowIfCancellationRequested();

            // Outputs method
            RestResponse result = await _scanScheduleCommandFactory
                .UpdateScanScheduleCommand(updateScanScheduleParameters, storageId).Execute(cancellationToken)
                .ConfigureAwait(false);
            // Like AddScanSchedule, this gives 200 whatever the RestResponse contains.
            return Ok(result);
        }

        // GET SCAN SCHEDULES
        [HttpGet("scan_schedules/{storageId}/{sortDirection}/{startIndex:int}/{count:int}")]
        [SwaggerOperation("Fetch scan schedules")]
        public async Task<ActionResult<EnumerateScanSchedulesDto>> EnumerateScanSchedules(string storageId,
            SortDirectionFilter sortDirection, int startIndex, int count, [FromQuery(Name = "name")] string? name,
            [FromQuery] string? user, [FromQuery] string? type, CancellationToken cancellationToken = default)
        {
            // The :int route constraints mean a non-numeric startIndex or count does not match
            // this route at all. A sortDirection value that cannot bind to the enum is rejected
            // with 400 by [ApiController].
            cancellationToken.ThrowIfCancellationRequested();

            // Name, user and type are optional query values; any that are missing reach the filter
            // as null.
            var scheduleFilter = new ScanScheduleFilter(name, user, type);
            // Only this action trims the storage id, so a route value of " abc " is queried as
            // "abc". StartIndex and Count are passed through unchecked for paging.
            var paginatorParams = new PaginatorParams()
            {
                StorageId = storageId.Trim(), SortDirectionFilter = sortDirection, StartIndex = startIndex,
                Count = count
            };
            // Outputs method
            EnumerateScanSchedulesDto result = await _scanScheduleQueryFactory
                .EnumerateScanSchedulesQuery(paginatorParams, scheduleFilter).Execute(cancellationToken)
                .ConfigureAwait(false);
            // A missing user and a missing storage both give 404; the DTO's result code tells them
            // apart.
            return result.Result switch
            {
                EnumerateScanSchedulesDto.ResultType.Success => Ok(result),
                EnumerateScanSchedulesDto.ResultType.UserNotFound => NotFound(result),
                EnumerateScanSchedulesDto.ResultType.StorageNotFound => NotFound(result),
                _ => throw new ArgumentOutOfRangeException("Result"),
            };
        }

        // GET SCAN SCHEDULE COUNT
        [HttpGet("scan_schedules/count/{storageId}")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<ActionResult<GetScanSchedulesCountDto>> GetScanSchedulesCount(
            string storageId, CancellationToken cancellationToken = default)
        {
            // ApiExplorerSettings hides this endpoint from the generated Swagger document, and
            // only the class-level read-only policy guards it.
            cancellationToken.ThrowIfCancellationRequested();

            // Outputs method
            GetScanSchedulesCountDto result = await _scanScheduleQueryFactory.GetScanSchedulesCount(storageId).Execute(cancellationToken)
                .ConfigureAwait(false);
            // The count DTO is returned with 200; there is no failure mapping.
            return Ok(result);
        }


        // DELETE STORAGE
        [HttpDelete("{storageId}")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Delete a storage")]
        public async Task<ActionResult> DeleteStorage(string storageId, CancellationToken cancellationToken = default)
        {
            // The order matters: delete, then audit, then the follow-up on other storages when the
            // delete succeeded.
            cancellationToken.ThrowIfCancellationRequested();

            var commandRequest = new DeleteStorageCommandRequest() { StorageId = storageId };
            // Outputs method
            DeleteStorageCommandResponse resultRestResponse =
                await _deleteStoragePipeline.Handle(commandRequest, cancellationToken).ConfigureAwait(false);

            // The delete is audited before its result is examined, so errors and not-found
            // outcomes are also logged.
            IStorageAuditor storageAuditor =
                await _auditorFactory.CreateStorageAuditor(this.GetCurrentUserId()).ConfigureAwait(false);
            await storageAuditor.LogDeleteStorage(resultRestResponse, cancellationToken).ConfigureAwait(false);

            switch (resultRestResponse.Result)
            {
                case DeleteStorageCommandResponse.ResultType.Success:
                    // The response's Storage describes the deleted storage and drives the
                    // adjustment of other storages. If this command throws, the storage is already
                    // deleted and audited but the client gets no 200.
                    await _updateOtherStoragesCommandFactory.CreateForDelete(resultRestResponse.Storage)
                        .Execute(cancellationToken).ConfigureAwait(false);
                    return Ok(resultRestResponse);
                case DeleteStorageCommandResponse.ResultType.Error:
                    return BadRequest(resultRestResponse);
                case DeleteStorageCommandResponse.ResultType.NotFound:
                    return NotFound(resultRestResponse);
                default:
                    // A result value the switch does not know throws instead of returning a
                    // response.
                    throw new ArgumentOutOfRangeException("Result");
            }
        }

        /// <summary>
        /// DELETE with a JSON array of schedule ids in the body, for example ["a","b"], scoped to
        /// the storage in the route.
        /// </summary>
        [HttpDelete("scan_schedule/{storageId}")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Delete scan schedules")]
        public async Task<ActionResult<DeleteScanSchedulesCommandResponse>> DeleteScanSchedules(
            [FromBody] string[] scanScheduleIds, string storageId,
            CancellationToken cancellationToken = default)
        {
            // The request is sent through MediatR, which routes it to whichever handler is
            // registered for DeleteScanSchedulesCommandRequest.
            cancellationToken.ThrowIfCancellationRequested();

            // Outputs method
            DeleteScanSchedulesCommandResponse deleteScanScheduleResponse = await _mediator
                .Send(
                    new DeleteScanSchedulesCommandRequest()
                        { StorageId = storageId, ScanScheduleIds = scanScheduleIds }, cancellationToken)
                .ConfigureAwait(false);

            // An id list the handler rejects comes back as FailedInvalidListOfIds and maps to 400;
            // success gives 200.
            return deleteScanScheduleResponse.Result switch
            {
                DeleteScanSchedulesCommandResponse.ResultType.Success => Ok(deleteScanScheduleResponse),
                DeleteScanSchedulesCommandResponse.ResultType.FailedInvalidListOfIds => BadRequest(
                    deleteScanScheduleResponse),
                _ => throw new ArgumentOutOfRangeException("Result"),
            };
        }

        #region Private methods

        /// <summary>
        /// Shared tail of every add action: create an auditor for the caller, log the add outcome,
        /// then map it to a status. Auditing precedes mapping, so every result the pipeline returns
        /// is logged.
        /// </summary>
        private async Task<ActionResult> LogAndHandleResult(AddStorageCommandResponse addStorageCommandResponse,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            IStorageAuditor storageAuditor =
                await _auditorFactory.CreateStorageAuditor(this.GetCurrentUserId()).ConfigureAwait(false);
            await storageAuditor.LogAddStorage(addStorageCommandResponse, cancellationToken).ConfigureAwait(false);
            // Handle result
            return HandleAddStorageDtoResult(addStorageCommandResponse);
        }

        /// <summary>
        /// Shared tail of every update action. It audits first, runs the other-storages follow-up
        /// only on success, and then maps the result, so the follow-up finishes before the client
        /// sees 200.
        /// </summary>
        private async Task<ActionResult> LogAndHandleUpdateResult(
            UpdateStorageCommandResponse updateStorageCommandResponse, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            IStorageAuditor storageAuditor =
                await _auditorFactory.CreateStorageAuditor(this.GetCurrentUserId()).ConfigureAwait(false);
            await storageAuditor.LogUpdateStorage(updateStorageCommandResponse, cancellationToken).ConfigureAwait(false);
            // On success the response carries both the storage before the change (OldStorage) and
            // after it (Storage); the factory builds the follow-up command from the pair.
            if (updateStorageCommandResponse.Result == UpdateStorageCommandResponse.ResultType.Success)
            {
                await _updateOtherStoragesCommandFactory.CreateForUpdate(updateStorageCommandResponse.OldStorage,
                        updateStorageCommandResponse.Storage)
                    .Execute(cancellationToken).ConfigureAwait(false);
            }
            // Handle result
            return HandleUpdateStorageCommandResponseResult(updateStorageCommandResponse);
        }

        /// <summary>
        /// Success gives 200. Every listed failure, whether a duplicate name, a failed connection
        /// test, a failed add or an empty associated core pool, gives 400 with the response as the
        /// body.
        /// </summary>
        private ActionResult HandleAddStorageDtoResult(AddStorageCommandResponse resultAddStorageCommandResponse)
        {
            return resultAddStorageCommandResponse.Result switch
            {
                AddStorageCommandResponse.ResultType.Success => Ok(resultAddStorageCommandResponse),
                AddStorageCommandResponse.ResultType.FailedStorageWithSameNameExists => BadRequest(
                    resultAddStorageCommandResponse),
                AddStorageCommandResponse.ResultType.FailedToTestStorage => BadRequest(
                    resultAddStorageCommandResponse),
                AddStorageCommandResponse.ResultType.FailedToAddStorage => BadRequest(
                    resultAddStorageCommandResponse),
                AddStorageCommandResponse.ResultType.FailedAssociatedCorePoolIsEmpty => BadRequest(
                    resultAddStorageCommandResponse),
                _ => throw new ArgumentOutOfRangeException("Result"),
            };
        }

        /// <summary>
        /// Only FailedStorageNotFound gives 404. The test, update, wrong-type and empty-core-pool
        /// failures give 400, and success gives 200.
        /// </summary>
        private ActionResult HandleUpdateStorageCommandResponseResult(
            UpdateStorageCommandResponse updateStorageCommandResponse)
        {
            return updateStorageCommandResponse.Result switch
            {
                UpdateStorageCommandResponse.ResultType.Success => Ok(updateStorageCommandResponse),
                UpdateStorageCommandResponse.ResultType.FailedStorageNotFound => NotFound(
                    updateStorageCommandResponse),
                UpdateStorageCommandResponse.ResultType.FailedToTestStorage => BadRequest(
                    updateStorageCommandResponse),
                UpdateStorageCommandResponse.ResultType.FailedToUpdateStorage => BadRequest(
                    updateStorageCommandResponse),
                UpdateStorageCommandResponse.ResultType.FailedWrongStorageType => BadRequest(
                    updateStorageCommandResponse),
                UpdateStorageCommandResponse.ResultType.FailedAssociatedCorePoolIsEmpty => BadRequest(
                    updateStorageCommandResponse),
                _ => throw new ArgumentOutOfRangeException("Result"),
            };
        }

        // RETRIEVE USER NAME
        [HttpGet("{storageId}/{userId}")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Retrieve storage user name")]
        public async Task<ActionResult<GetStorageUserNameDto>> RetrieveUserNameFromStorage(string storageId,
            string userId, CancellationToken cancellationToken = default)
        {
            // The route {storageId}/{userId} catches two-segment GETs whose second segment is not
            // a literal used elsewhere. For example, .../abc/users goes to EnumerateStorageUsers,
            // while .../abc/u42 arrives here with userId "u42".
            cancellationToken.ThrowIfCancellationRequested();

            // Outputs method
            GetStorageUserNameDto result = await _queryFactory.RetrieveUserNameFromStorageQuery(storageId, userId)
                .Execute(cancellationToken).ConfigureAwait(false);

            // Both a missing user and a missing storage give 404. Storages that cannot resolve
            // users give 400.
            return result.Result switch
            {
                GetStorageUserNameDto.ResultType.Success => Ok(result),
                GetStorageUserNameDto.ResultType.UserNotFound => NotFound(result),
                GetStorageUserNameDto.ResultType.StorageIsNotUserCompatible => BadRequest(result),
                GetStorageUserNameDto.ResultType.StorageNotFound => NotFound(result),
                _ => throw new ArgumentOutOfRangeException("Result"),
            };
        }

        // RETRIEVE LOCATION
        [HttpGet("{storageId}/location/{locationId}")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [SwaggerOperation("Retrieve storage location")]
        public async Task<ActionResult<GetStorageLocationNameDto>> RetrieveLocationNameFromStorage(string storageId,
            string locationId, CancellationToken cancellationToken = default)
        {
            // The literal "location" segment makes this a three-segment route, so it does not
            // compete with {storageId}/{userId}.
            cancellationToken.ThrowIfCancellationRequested();

            // Outputs method
            GetStorageLocationNameDto result = await _queryFactory
                .RetrieveLocationNameFromStorageQuery(storageId, locationId).Execute(cancellationToken)
                .ConfigureAwait(false);

            // The mapping mirrors RetrieveUserNameFromStorage: a missing location or storage gives
            // 404, and a storage without location support gives 400.
            return result.Result switch
            {
                GetStorageLocationNameDto.ResultType.Success => Ok(result),
                GetStorageLocationNameDto.ResultType.LocationNotFound => NotFound(result),
                GetStorageLocationNameDto.ResultType.StorageIsNotLocationCompatible => BadRequest(result),
                GetStorageLocationNameDto.ResultType.StorageNotFound => NotFound(result),
                _ => throw new ArgumentOutOfRangeException("Result"),
            };
        }

        #endregion
    }
}
