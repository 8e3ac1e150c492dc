/*
 * Exposes administrator-only HTTP endpoints to list external loggers, switch one on or off, add or
 * update a UDP syslog target, and delete one. Each write endpoint builds a
 * ModifyExternalLoggerCommandRequest, sends it through the injected mediator, publishes an audit
 * notification, and then maps the response's Result to an HTTP status in GetResult. The operation
 * type is tagged on both the request and the audit notification. The audit step runs before the
 * status is chosen and whatever the outcome, so rejected changes are recorded too. The read
 * endpoint sends a query and maps its result directly, with no audit.
 */
namespace jalridex.mdcs.api.gateway
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using MediatR;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using jalridex.mdcs.eventbus;
    using Swashbuckle.AspNetCore.Annotations;

    /// <summary>
    /// [controller] resolves to "ExternalLogger", so the routes live under api/ExternalLogger. The
    /// class-level policy applies to every action here.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [Authorize(Policy = "HasAdministrativePrivileges")]
    [SwaggerTag("Manage external loggers")]
    public class ExternalLoggerController : Controller
    {
        #region Fields

        /// <summary>
        /// The mediator is used two ways: Send for request/response commands and queries, and
        /// Publish for the audit notification.
        /// </summary>
        private readonly IMediator _mediator;

        #endregion

        #region Constructors and Destructors

        public ExternalLoggerController(IMediator mediator)
        {
            // A missing mediator fails construction at once rather than failing with a null
            // reference on the first request.
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        #endregion

        #region Public Methods and Operators

        [HttpGet]
        [SwaggerOperation("Retrieve external loggers")]
        public async Task<ActionResult<EnumerateExternalLoggersQueryResponse>> EnumerateExternalLoggers(CancellationToken cancellationToken = default)
        {
            // If the request is already cancelled, this throws OperationCanceledException before
            // anything is sent.
            cancellationToken.ThrowIfCancellationRequested();

            var response = await _mediator.Send(new EnumerateExternalLoggersQueryRequest(), cancellationToken).ConfigureAwait(false);

            // Error maps to 400 and InternalError to 500. Any other value throws instead of
            // returning a response.
            return response.Result switch
            {
                EnumerateExternalLoggersQueryResponse.ResultType.Success => Ok(response),
                EnumerateExternalLoggersQueryResponse.ResultType.Error => BadRequest(response),
                EnumerateExternalLoggersQueryResponse.ResultType.InternalError => StatusCode(StatusCodes.Status500InternalServerError, response),
                _ => throw new ArgumentOutOfRangeException(nameof(response.Result))
            };
        }

        /// <summary>
        /// Carries only Id and IsEnabled. LoggerType and ConnectionSettings stay unset on the
        /// command, so this route cannot change the target's settings.
        /// </summary>
        [HttpPut("status")]
        [SwaggerOperation("Update external logger state")]
        public async Task<ActionResult> UpdateExternalLoggerStatus([FromBody] UpdateExternalLoggerStatusParameters updateExternalLoggerEnabledParameters, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var updateExternalLoggerEnabledResponse = await _mediator.Send(
                    new ModifyExternalLoggerCommandRequest
                    {
                        Id = updateExternalLoggerEnabledParameters.Id,
                        OperationType = ExternalLoggerOperationType.UpdateStatus,
                        IsEnabled = updateExternalLoggerEnabledParameters.IsEnabled,
                    }, 
                    cancellationToken)
                .ConfigureAwait(false);

            // Published after the command has already run. If Publish throws, the caller gets the
            // exception rather than the mapped result, even though the change may have been
            // applied.
            await PublishAuditNotification(updateExternalLoggerEnabledResponse, ExternalLoggerOperationType.UpdateStatus, cancellationToken).ConfigureAwait(false);

            return GetResult(updateExternalLoggerEnabledResponse);
        }

        /// <summary>
        /// No Id is set because this is an Add. The flat body fields for address, port, format and
        /// facility are folded into a SyslogUdpConnectionSettingsDto.
        /// </summary>
        [HttpPost("udpSyslog")]
        [SwaggerOperation("Add a new Syslog server configuration")]
        public async Task<ActionResult> AddSyslogServer([FromBody] AddUdpSyslogExternalLoggerParameters addUdpSyslogExternalLoggerParameters, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var addExternalLoggerCommandResponse = await _mediator.Send(
                    new ModifyExternalLoggerCommandRequest
                    {
                        IsEnabled = addUdpSyslogExternalLoggerParameters.IsEnabled,
                        OperationType = ExternalLoggerOperationType.Add,
                        LoggerType = addUdpSyslogExternalLoggerParameters.LoggerType,
                        ConnectionSettings = new SyslogUdpConnectionSettingsDto
                        {
                            ServerAddress = addUdpSyslogExternalLoggerParameters.ServerAddress,
                            Port = addUdpSyslogExternalLoggerParameters.Port,
                            Format = addUdpSyslogExternalLoggerParameters.Format,
                            Facility = addUdpSyslogExternalLoggerParameters.Facility
                        }
                    },
                    cancellationToken)
                .ConfigureAwait(false);

            await PublishAuditNotification(addExternalLoggerCommandResponse, ExternalLoggerOperationType.Add, cancellationToken).ConfigureAwait(false);

            return GetResult(addExternalLoggerCommandResponse);
        }

        /// <summary>
        /// Takes the same fields as the add route plus Id, which selects the existing logger. The
        /// whole connection settings object is rebuilt from the body rather than patched field by
        /// field.
        /// </summary>
        [HttpPut("udpSyslog")]
        [SwaggerOperation("Update a Syslog server configuration")]
        public async Task<ActionResult> UpdateSyslogServer([FromBody] UpdateUdpSyslogExternalLoggerParameters updateUdpSyslogExternalLoggerParameters, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var updateExternalLoggerCommandResponse = await _mediator.Send(
                    new ModifyExternalLoggerCommandRequest
                    {
                        Id = updateUdpSyslogExternalLoggerParameters.Id,
                        OperationType = ExternalLoggerOperationType.Update,
                        IsEnabled = updateUdpSyslogExternalLoggerParameters.IsEnabled,
                        LoggerType = updateUdpSyslogExternalLoggerParameters.LoggerType,
                        ConnectionSettings = new SyslogUdpConnectionSettingsDto
                        {
                            ServerAddress = updateUdpSyslogExternalLoggerParameters.ServerAddress,
                            Port = updateUdpSyslogExternalLoggerParameters.Port,
                            Format = updateUdpSyslogExternalLoggerParameters.Format,
                            Facility = updateUdpSyslogExternalLoggerParameters.Facility
                        }
                    },
                    cancellationToken)
                .ConfigureAwait(false);

            await PublishAuditNotification(updateExternalLoggerCommandResponse, ExternalLoggerOperationType.Update, cancellationToken).ConfigureAwait(false);

            return GetResult(updateExternalLoggerCommandResponse);
        }

        /// <summary>
        /// Takes the id from the route segment, for example DELETE api/ExternalLogger/abc sends Id
        /// "abc". Only Id and OperationType are set.
        /// </summary>
        [HttpDelete("{id}")]
        [SwaggerOperation("Delete external logger")]
        public async Task<ActionResult> DeleteExternalLoggerConfigurationById(string id, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var deleteExternalLoggerCommandResponse = await _mediator.Send(
                    new ModifyExternalLoggerCommandRequest
                    {
                        Id = id, 
                        OperationType = ExternalLoggerOperationType.Delete
                    }, 
                    cancellationToken)
                .ConfigureAwait(false);

            await PublishAuditNotification(deleteExternalLoggerCommandResponse, ExternalLoggerOperationType.Delete, cancellationToken).ConfigureAwait(false);

            return GetResult(deleteExternalLoggerCommandResponse);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Records who acted and what came back. AuditData is the full command response, so failed
        /// results are audited with their Result value. RequestUserId comes from GetCurrentUserId
        /// on this controller.
        /// </summary>
        private async Task PublishAuditNotification(
            ModifyExternalLoggerCommandResponse response,
            ExternalLoggerOperationType operationType,
            CancellationToken cancellationToken)
        {
            await _mediator.Publish(
                    new ModifyExternalLoggerAuditNotification
                    {
                        AuditData = response,
                        Operation = operationType,
                        RequestUserId = this.GetCurrentUserId()
                    },
                    cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// All non-success results, including FailedNotFound, map to 400 rather than 404. Unmapped
        /// values throw, and the framework turns that into a 500.
        /// </summary>
        private ActionResult GetResult(ModifyExternalLoggerCommandResponse response)
        {
            // Success returns 200 with the response as the body, and the failure cases carry the
            // same response object in the 400 body.
            return response.Result switch
            {
                ModifyExternalLoggerCommandResponse.ResultType.Success => Ok(response),
                ModifyExternalLoggerCommandResponse.ResultType.Failed => BadRequest(response),
                ModifyExternalLoggerCommandResponse.ResultType.FailedNotFound => BadRequest(response),
                ModifyExternalLoggerCommandResponse.ResultType.FailedToTestConfiguration => BadRequest(response),
                ModifyExternalLoggerCommandResponse.ResultType.FailedSameConfiguration => BadRequest(response),
                ModifyExternalLoggerCommandResponse.ResultType.FailedAlreadyEnabledDisabled => BadRequest(response),
                ModifyExternalLoggerCommandResponse.ResultType.FailedNumberOfIntegrationsExceeded => BadRequest(response),
                _ => throw new ArgumentOutOfRangeException(nameof(response.Result))
            };
        }

        #endregion
    }
}
