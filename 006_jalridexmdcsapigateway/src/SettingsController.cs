/*
 * Serves the settings HTTP API: export and import of configuration, email notification, SMTP and
 * retention settings, and license activation, deactivation and lookup. Each action checks
 * cancellation and then hands its work to a query, command or pipeline from the injected
 * factories. Write actions log the outcome through an auditor created for the current user, and
 * this logging runs before the result is mapped to a status code, so failed outcomes are recorded
 * too. Result enums map to 200, 400 or 404, and any unlisted value throws
 * ArgumentOutOfRangeException. License deactivation is shared by export and the deactivate
 * endpoint, and activation result mapping is shared by online and offline activation.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.import.data;
using jalridex.mdcs.models;
using Swashbuckle.AspNetCore.Annotations;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Every action is routed under api/settings and requires the HasAdministrativePrivileges
    /// policy, except GetLicenseValidation, which opts out with AllowAnonymous.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    [Authorize(Policy = "HasAdministrativePrivileges")]
    [SwaggerTag("List or update your settings")]
    public sealed class SettingsController : ControllerBase
    {
        /// <summary>
        /// Collaborators supplied by dependency injection and kept for the controller's lifetime;
        /// each action uses only the factories it needs.
        /// </summary>
        private readonly IImportSettingsPipeline _importSettingsPipeline;
        private readonly IUpdateSmtpConfigPipeline _updateSmtpConfigPipeline;
        private readonly IQueryFactory _queryFactory;
        private readonly ICommandFactory _commandFactory;
        private readonly IHttpRequestReader _httpRequestReader;
        private readonly IAuditorFactory _auditorFactory;
        private readonly ILicensingCommandFactory _licensingCommandFactory;

        public SettingsController(IImportSettingsPipeline importSettingsPipeline,
            IQueryFactory queryFactory, ICommandFactory commandFactory, IHttpRequestReader httpRequestReader,
            IAuditorFactory auditorFactory, ILicensingCommandFactory licensingCommandFactory, IUpdateSmtpConfigPipeline updateSmtpConfigPipeline)
        {
            // Each dependency is null-checked so a missing registration fails when the controller
            // is built rather than partway through a request.
            _importSettingsPipeline = importSettingsPipeline ?? throw new ArgumentNullException(nameof(importSettingsPipeline));
            _queryFactory = queryFactory ?? throw new ArgumentNullException(nameof(queryFactory));
            _commandFactory = commandFactory ?? throw new ArgumentNullException(nameof(commandFactory));
            _httpRequestReader = httpRequestReader ?? throw new ArgumentNullException(nameof(httpRequestReader));
            _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
            _licensingCommandFactory = licensingCommandFactory ?? throw new ArgumentNullException(nameof(licensingCommandFactory));
            _updateSmtpConfigPipeline = updateSmtpConfigPipeline ?? throw new ArgumentNullException(nameof(updateSmtpConfigPipeline));
        }

        /// <summary>
        /// Hidden from the API explorer; the three query flags choose which sections go into the
        /// downloaded JSON file.
        /// </summary>
        [HttpGet("export")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<IActionResult> ExportSettings([FromQuery] bool exportLicense,
            [FromQuery] bool exportSmtp, [FromQuery] bool exportEmailNotifications, CancellationToken cancellationToken = default)
        {
            // An already-cancelled request throws OperationCanceledException here, before any
            // query, command or audit runs; every action starts this way.
            cancellationToken.ThrowIfCancellationRequested();
            var exportSettingsParam = new ExportSettingsParameters
            {
                ShouldExportLicense = exportLicense,
                ShouldExportSmtpSettings = exportSmtp,
                ShouldExportEmailNotificationsSettings = exportEmailNotifications
            };

            // The snapshot is taken before the license is deactivated below, so it reflects the
            // state before deactivation; if deactivation then fails, the snapshot is discarded and
            // no file is returned.
            var exportedSettings = await _queryFactory.ExportSettingsQuery(exportSettingsParam)
                                                      .Execute(cancellationToken)
                                                      .ConfigureAwait(false);
            // Exporting the license also deactivates it on this instance; when the flag is false,
            // no licensing call is made.
            if (exportLicense)
            {
                var deactivationDto = await DeactivateLicense(cancellationToken).ConfigureAwait(false);
                switch (deactivationDto.Result)
                {
                    // Only Success lets the export continue; the failure branches return early and
                    // skip the export audit entry.
                    case DeactivationDto.ResultType.Success:
                        break;
                    case DeactivationDto.ResultType.FailedToDeactivate:
                    case DeactivationDto.ResultType.FailedToDeactivateDeploymentIdMalformed:
                        return BadRequest(deactivationDto);
                    case DeactivationDto.ResultType.NotFound:
                        return NotFound(deactivationDto);
                    default:
                        throw new ArgumentOutOfRangeException(nameof(deactivationDto.Result));
                }
            }

            // This point is reached only when the license was not requested or its deactivation
            // succeeded, so the export audit records completed exports only.
            var exportAuditor = await _auditorFactory.CreateImportExportAuditor(this.GetCurrentUserId())
                                                     .ConfigureAwait(false);
            await exportAuditor.LogExportConfig(exportSmtp, exportLicense, cancellationToken)
                               .ConfigureAwait(false);

            // The whole query result is serialized with Newtonsoft's default settings and sent as
            // a download with a fixed file name.
            var configFile = JsonConvert.SerializeObject(exportedSettings);
            return File(configFile.ToStream(), "application/octet-stream", "mdss-config.json");
        }
        
        /// <summary>
        /// Runs the deactivation command and logs the result through a license auditor whatever the
        /// outcome. The DTO comes back without a status mapping, so each caller picks its own
        /// response: ExportSettings stops on failure, and Deactivate maps every case.
        /// </summary>
        private async Task<DeactivationDto> DeactivateLicense(CancellationToken cancellationToken)
        {
            var resultDeactivationDto = await _licensingCommandFactory.DeactivationCommand()
                                                              .Execute(cancellationToken)
                                                              .ConfigureAwait(false);
            var licenseAuditor = await _auditorFactory.CreateLicenseAuditor(this.GetCurrentUserId())
                                                      .ConfigureAwait(false);
            await licenseAuditor.LogLicenseDeactivation(resultDeactivationDto, cancellationToken)
                                .ConfigureAwait(false);
            return resultDeactivationDto;
        }

        /// <summary>
        /// Hidden from the API explorer; the raw request body is the configuration JSON, and
        /// ASP.NET Core rejects a body larger than the RequestSizeLimit byte count before this
        /// method runs.
        /// </summary>
        [HttpPost("import")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [RequestSizeLimit(14_365_491)]
        public async Task<ActionResult<ImportSettingsCommandResponse>> ImportSettings(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Read once and reused for the pipeline request and for both auditors, so every entry
            // for this request names the same user.
            var requestUserId = this.GetCurrentUserId();
            ImportSettingsCommandResponse importSettingsCommandPayload;
            // This reference comparison catches only a body that is the Stream.Null instance
            // itself; any other empty stream goes on to the reader and the pipeline.
            if (!Equals(Request.Body, Stream.Null))
            {
                string importConfigJson;
                // The await using disposes the request body after it has been decoded to text.
                await using (Request.Body)
                {
                    importConfigJson = await _httpRequestReader.DecodeStream(Request.Body, cancellationToken)
                                                               .ConfigureAwait(false);
                }

                // The pipeline gets the undecoded JSON text and the caller's id, and reports its
                // outcome in Result, including deserialization, upgrade and license activation
                // failures.
                importSettingsCommandPayload = await _importSettingsPipeline.Handle(
                                                                                 new ImportSettingsCommandRequest
                                                                                 {
                                                                                     JsonConfiguration = importConfigJson,
                                                                                     RequestUserId = requestUserId
                                                                                 }, cancellationToken)
                                                                             .ConfigureAwait(false);

                // A non-null ActivationDto means the imported file led to a license activation
                // attempt, which is logged as an online activation alongside the import audit.
                if (importSettingsCommandPayload.ActivationDto != null)
                {
                    var licenseAuditor = await _auditorFactory.CreateLicenseAuditor(requestUserId)
                                                              .ConfigureAwait(false);
                    await licenseAuditor
                          .LogLicenseActivation(importSettingsCommandPayload.ActivationDto, LicenseAction.OnlineActivation, cancellationToken).ConfigureAwait(false);
                }
            }
            else
            {
                // An empty body skips the pipeline; this response still goes through the import
                // audit and the switch below, which maps it to 400.
                importSettingsCommandPayload
                    = new ImportSettingsCommandResponse
                    {
                        Result = ImportSettingsCommandResponse.ResultType.FailedRequestBodyIsEmpty,
                        ResponseKey = "REST_API_MSG_IMPORT_SETTINGS_FAILED_REQUEST_BODY_IS_EMPTY",
                        ResponseMessage = "Failed to import settings. The file you have entered is empty."
                    };
            }

            // The import is audited for every request, both successful and failed, including an
            // empty body.
            var importExportAuditor = await _auditorFactory.CreateImportExportAuditor(requestUserId)
                                                     .ConfigureAwait(false);
            await importExportAuditor.LogImportConfig(importSettingsCommandPayload, importSettingsCommandPayload.AreSmtpSettingsImported, 
                                                      importSettingsCommandPayload.IsLicenseImported, cancellationToken)
                               .ConfigureAwait(false);

            ActionResult<ImportSettingsCommandResponse> result;
            // Success maps to 200 and the four listed failures to 400; any other value throws
            // after the audit entry has already been written.
            switch (importSettingsCommandPayload.Result)
            {
                case ImportSettingsCommandResponse.ResultType.Success:
                    result = Ok(importSettingsCommandPayload);
                    break;
                case ImportSettingsCommandResponse.ResultType.FailedToUpgradeConfigFile:
                    result = BadRequest(importSettingsCommandPayload);
                    break;
                case ImportSettingsCommandResponse.ResultType.FailedRequestBodyIsEmpty:
                    result = BadRequest(importSettingsCommandPayload);
                    break;
                case ImportSettingsCommandResponse.ResultType.FailedToActivateLicense:
                    result = BadRequest(importSettingsCommandPayload);
                    break;
                case ImportSettingsCommandResponse.ResultType.FailedToDeserializeConfigFile:
                    result = BadRequest(importSettingsCommandPayload);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(importSettingsCommandPayload.Result));
            }

            return result;
        }

        /// <summary>
        /// Replaces the email notification configuration with the bound body.
        /// </summary>
        [HttpPut("notifications")]
        [SwaggerOperation("Update email notifications configuration")]
        public async Task<ActionResult<UpdateEmailNotificationsConfigDto>> UpdateEmailNotificationsConfig(
                                                                                                          [FromBody] EmailNotificationsConfigParameters emailNotificationsConfigParameters,
                                                                                                          CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The command does the update and reports Success or NotFound in the returned DTO.
            var resultDto = await _commandFactory.UpdateEmailNotificationsConfigCommand(emailNotificationsConfigParameters)
                                                 .Execute(cancellationToken)
                                                 .ConfigureAwait(false);
            // The audit is written before the status mapping, so a NotFound outcome is logged as
            // well.
            var auditor = await _auditorFactory.CreateNotificationAuditor(this.GetCurrentUserId()).ConfigureAwait(false);
            await auditor.LogEmailNotifications(resultDto, cancellationToken).ConfigureAwait(false);

            ActionResult<UpdateEmailNotificationsConfigDto> result;
            // Success gives 200 and NotFound gives 404; any other value throws.
            switch (resultDto.Result)
            {
                case UpdateEmailNotificationsConfigDto.ResultType.Success:
                    result = Ok(resultDto);
                    break;
                case UpdateEmailNotificationsConfigDto.ResultType.NotFound:
                    result = NotFound(resultDto);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(resultDto.Result));
            }

            return result;
        }

        /// <summary>
        /// The bound request is changed in place: the caller's email is stamped onto it before the
        /// pipeline sees it.
        /// </summary>
        [HttpPatch("smtp")]
        [SwaggerOperation("Update SMTP configuration")]
        public async Task<ActionResult<UpdateSmtpConfigCommandResponse>> UpdateSmtpConfig(
                                                                                               [FromBody] UpdateSmtpConfigCommandRequest updateSmtpConfigCommandRequest,
                                                                                               CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The request user is looked up through the query factory so its Email can travel with
            // the SMTP update.
            var user = await this.GetRequestUser(_queryFactory, cancellationToken).ConfigureAwait(false);
            updateSmtpConfigCommandRequest.RequestUserEmail = user.Email;

            // The pipeline does the update and reports its outcome in Result.
            var commandResponse = await _updateSmtpConfigPipeline.Handle(updateSmtpConfigCommandRequest, cancellationToken).ConfigureAwait(false);

            // The SMTP audit records every outcome, including failures, before the status is
            // chosen.
            var auditor = await _auditorFactory.CreateSmtpAuditor(this.GetCurrentUserId()).ConfigureAwait(false);
            await auditor.LogSmtp(commandResponse, cancellationToken).ConfigureAwait(false);

            ActionResult<UpdateSmtpConfigCommandResponse> result;

            // Success gives 200, a missing config gives 404 and an invalid config gives 400; any
            // other value throws.
            switch (commandResponse.Result)
            {
                case UpdateSmtpConfigCommandResponse.ResultType.Success:
                    result = Ok(commandResponse);
                    break;
                
                case UpdateSmtpConfigCommandResponse.ResultType.FailedSmtpConfigNotFound:
                    result = NotFound(commandResponse);
                    break;
                
                case UpdateSmtpConfigCommandResponse.ResultType.FailedSmtpConfigInvalid:
                    result = BadRequest(commandResponse);
                    break;
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(commandResponse.Result));
            }

            return result;
        }

        /// <summary>
        /// Read-only, so nothing is audited.
        /// </summary>
        [HttpGet("smtp")]
        [SwaggerOperation("Fetch SMTP configuration")]
        public async Task<ActionResult<UpdateSmtpConfigCommandRequest>> GetSmtpConfig(
                                                                         CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var response = await _queryFactory.GetSmtpConfigDtoQuery()
                                                              .Execute(cancellationToken)
                                                              .ConfigureAwait(false);
            ActionResult<UpdateSmtpConfigCommandRequest> result;

            // Success returns the query response with 200 and NotFound with 404; any other value
            // throws.
            switch (response.Result)
            {
                case GetSmtpConfigQueryResponse.ResultType.Success:
                    result = Ok(response);
                    break;
                case GetSmtpConfigQueryResponse.ResultType.NotFound:
                    result = NotFound(response);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(response.Result));
            }

            return result;
        }

        /// <summary>
        /// Read-only and not audited.
        /// </summary>
        [HttpGet("notifications")]
        [SwaggerOperation("Get email notifications configuration")]
        public async Task<ActionResult<EmailNotificationsConfigDto>> GetEmailNotificationsConfig(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var resultDto = await _queryFactory.GetEmailNotificationsConfigDtoQuery()
                                                          .Execute(cancellationToken)
                                                          .ConfigureAwait(false);
            ActionResult<EmailNotificationsConfigDto> result;
            // Success gives 200 and NotFound gives 404; any other value throws.
            switch (resultDto.Result)
            {
                case EmailNotificationsConfigDto.ResultType.Success:
                    result = Ok(resultDto);
                    break;
                case EmailNotificationsConfigDto.ResultType.NotFound:
                    result = NotFound(resultDto);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(resultDto.Result));
            }

            return result;
        }

        /// <summary>
        /// Activates the license from the JSON parameters; the outcome is audited and then mapped
        /// by HandleActivationDtoResult.
        /// </summary>
        [HttpPost("admin/license/activate/online")]
        [SwaggerOperation("Online license activation")]
        public async Task<IActionResult> ActivateOnline([FromBody] OnlineActivationParameters onlineActivationParameters,
                                                 CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            // The command reports success or one of several failure kinds in the DTO instead of
            // throwing.
            var resultActivationDto = await _licensingCommandFactory.OnlineActivationCommand(onlineActivationParameters)
                                                                    .Execute(cancellationToken)
                                                                    .ConfigureAwait(false);

            // Every attempt is logged, whether it succeeded or failed, with the online activation
            // action.
            var licenseAuditor = await _auditorFactory.CreateLicenseAuditor(this.GetCurrentUserId())
                                                      .ConfigureAwait(false);
            await licenseAuditor.LogLicenseActivation(resultActivationDto, LicenseAction.OnlineActivation, cancellationToken).ConfigureAwait(false);
            return HandleActivationDtoResult(resultActivationDto);
        }

        /// <summary>
        /// Shared by online and offline activation: Success gives 200, each of the five listed
        /// failure kinds gives 400 with the DTO as body, and any other value throws.
        /// </summary>
        private IActionResult HandleActivationDtoResult(ActivationDto resultActivationDto)
        {
            switch (resultActivationDto.Result)
            {
                case ActivationDto.ResultType.Success:
                    return Ok(resultActivationDto);
                case ActivationDto.ResultType.FailedToActivate:
                    return BadRequest(resultActivationDto);
                case ActivationDto.ResultType.FailedToActivateActivationKeyNotValid:
                    return BadRequest(resultActivationDto);
                case ActivationDto.ResultType.FailedToActivateDeploymentIdMalformed:
                    return BadRequest(resultActivationDto);
                case ActivationDto.ResultType.FailedToActivateExpirationDateNotValid:
                    return BadRequest(resultActivationDto);
                case ActivationDto.ResultType.FailedToActivateLicenseContentNotValid:
                    return BadRequest(resultActivationDto);
                default:
                    throw new ArgumentOutOfRangeException(nameof(resultActivationDto.Result));
            }
        }

        /// <summary>
        /// The license content is sent as the raw body, and ASP.NET Core rejects a body larger than
        /// the RequestSizeLimit byte count before this method runs.
        /// </summary>
        [HttpPost("admin/license/activate/offline")]
        [SwaggerOperation("Offline license activation")]
        [RequestSizeLimit(7_014)]
        public async Task<IActionResult> ActivateOffline(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A Stream.Null body returns 400 with RestResponse.Error before any command runs, and
            // no audit entry is written.
            if (Equals(Request.Body, Stream.Null))
            {
                return BadRequest(RestResponse.Error);
            }

            var offlineActivationParameters
                = new OfflineActivationParameters();

            string licenseContent;
            
            // The body is decoded to text and disposed; that text is the whole offline license
            // content.
            await using (Request.Body)
            {
                licenseContent = await _httpRequestReader.DecodeStream(Request.Body, cancellationToken).ConfigureAwait(false);
            }
            offlineActivationParameters.LicenseContent = licenseContent;

            // The offline command takes only the decoded license content and reports its outcome
            // in the DTO.
            var resultActivationDto
                = await _licensingCommandFactory.OfflineActivationCommand(offlineActivationParameters)
                                                .Execute(cancellationToken)
                                                .ConfigureAwait(false);

            var licenseAuditor = await _auditorFactory.CreateLicenseAuditor(this.GetCurrentUserId())
                                                      .ConfigureAwait(false);
            // The attempt is logged as an offline activation before the shared mapping, so
            // failures are recorded too.
            await licenseAuditor.LogLicenseActivation(resultActivationDto, LicenseAction.OfflineActivation, cancellationToken).ConfigureAwait(false);
            return HandleActivationDtoResult(resultActivationDto);
        }

        /// <summary>
        /// Read-only: UnableToRetrieve gives 400 and NotFound gives 404; nothing is audited.
        /// </summary>
        [HttpGet("admin/license")]
        [SwaggerOperation("Get license details")]
        public async Task<IActionResult> GetLicense(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var resultLicenseDto = await _licensingCommandFactory.GetLicenseCommand()
                                                     .Execute(cancellationToken)
                                                     .ConfigureAwait(false);
            // Success returns the license DTO with 200; any value not listed throws.
            switch (resultLicenseDto.Result)
            {
                case LicenseDto.ResultType.Success:
                    return Ok(resultLicenseDto);
                case LicenseDto.ResultType.UnableToRetrieve:
                    return BadRequest(resultLicenseDto);
                case LicenseDto.ResultType.NotFound:
                    return NotFound(resultLicenseDto);
                default:
                    throw new ArgumentOutOfRangeException(nameof(resultLicenseDto.Result));
            }
        }

        /// <summary>
        /// AllowAnonymous lifts the controller's admin policy for this action only, and it is
        /// hidden from the API explorer.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("license/validation")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<ActionResult<LicenseValidationDto>> GetLicenseValidation(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var resultLicenseValidationDto = await _queryFactory.GetLicenseValidationQuery()
                                                     .Execute(cancellationToken)
                                                     .ConfigureAwait(false);
            // The validation DTO is always returned with 200; this action does no status mapping.
            return Ok(resultLicenseValidationDto);
        }

        /// <summary>
        /// Unlike export, deactivation here returns a response for every listed outcome rather than
        /// continuing on success.
        /// </summary>
        [HttpPost("admin/license/deactivate")]
        [SwaggerOperation("Deactivate license")]
        public async Task<IActionResult> Deactivate(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // DeactivateLicense has already written the license audit entry by the time the result
            // is mapped.
            var resultDeactivationDto = await DeactivateLicense(cancellationToken).ConfigureAwait(false);

            // Success gives 200, both deactivation failures give 400 and NotFound gives 404; any
            // other value throws.
            switch (resultDeactivationDto.Result)
            {
                case DeactivationDto.ResultType.Success:
                    return Ok(resultDeactivationDto);
                case DeactivationDto.ResultType.FailedToDeactivate:
                    return BadRequest(resultDeactivationDto);
                case DeactivationDto.ResultType.FailedToDeactivateDeploymentIdMalformed:
                    return BadRequest(resultDeactivationDto);
                case DeactivationDto.ResultType.NotFound:
                    return NotFound(resultDeactivationDto);
                default:
                    throw new ArgumentOutOfRangeException(nameof(resultDeactivationDto.Result));
            }
        }

        /// <summary>
        /// Replaces the data retention configuration and responds with the command's RestResponse.
        /// </summary>
        [HttpPut("retention")]
        [SwaggerOperation("Update retention configuration")]
        public async Task<ActionResult<RestResponse>> UpdateRetentionsConfig(
                                                                             [FromBody] RetentionConfigParameters updateRetentionConfigParameters,
                                                                             CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The command reports Success or Error in Result rather than throwing.
            var result = await _commandFactory.UpdateRetentionConfigCommand(updateRetentionConfigParameters)
                                              .Execute(cancellationToken)
                                              .ConfigureAwait(false);
            // The retention change is audited before mapping, so an Error outcome is logged as
            // well.
            var auditor = await _auditorFactory.CreateDataRetentionAuditor(this.GetCurrentUserId()).ConfigureAwait(false);
            await auditor.LogDataRetention(result, cancellationToken).ConfigureAwait(false);
            ActionResult<RestResponse> actionResult;
            // Success gives 200 and Error gives 400; any other value throws.
            switch (result.Result)
            {
                case RestResponse.ResultType.Success:
                    actionResult = Ok(result);
                    break;
                case RestResponse.ResultType.Error:
                    actionResult = BadRequest(result);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(result.Result));
            }

            return actionResult;
        }

        /// <summary>
        /// Read-only and not audited.
        /// </summary>
        [HttpGet("retention")]
        [SwaggerOperation("Fetch retention configuration")]
        public async Task<ActionResult<RetentionConfigDto>> GetRetentionsConfig(
                                                                  CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var resultDto = await _queryFactory.GetRetentionConfigDtoQuery()
                                                     .Execute(cancellationToken)
                                                     .ConfigureAwait(false);
            ActionResult<RetentionConfigDto> result;
            // Success gives 200 and NotFound gives 404; any other value throws.
            switch (resultDto.Result)
            {
                case RetentionConfigDto.ResultType.Success:
                    result = Ok(resultDto);
                    break;
                case RetentionConfigDto.ResultType.NotFound:
                    result = NotFound(resultDto);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(resultDto.Result));
            }

            return result;
        }
    }
}
