/*
 * Serves paged, optionally filtered audit log reads to any authenticated caller at GET
 * api/Audit/{startIndex}/{count}. The two route values are parsed as integers. The optional
 * logType, categoryType and logLevel query values are parsed into enums and collected in an
 * AuditLogFilter, and the assembled query goes through the mediator. Any parse failure returns 400
 * before the mediator is called.
 */
#nullable enable
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using jalridex.mdcs.models;
using Swashbuckle.AspNetCore.Annotations;

namespace jalridex.mdcs.api.gateway
{
    [SwaggerTag("List audit information")]
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public sealed class AuditController : ControllerBase
    {
        private readonly IMediator _mediator;

        public AuditController(IMediator mediator)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        /// <summary>
        /// Both route values are taken as strings, so a non-numeric value such as "abc" is rejected
        /// here by TryParse with an empty 400.
        /// </summary>
        [HttpGet("{startIndex}/{count}")]
        [SwaggerOperation(Summary = "Fetch audit logs")]
        public async Task<ActionResult<EnumerateLogsQueryResponse>> EnumerateAuditLogs(string startIndex,
            string count, [FromQuery] string? logType, [FromQuery] string? categoryType, [FromQuery] string? logLevel, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Only the integer format is checked. "-5" or "0" parse and are passed on as is, while
            // values beyond the int range fail to parse and give 400.
            var isValidStartIndex = int.TryParse(startIndex, out var startIndexValue);
            if (!isValidStartIndex)
            {
                return BadRequest();
            }

            var isValidCount = int.TryParse(count, out var countValue);
            if (!isValidCount)
            {
                return BadRequest();
            }

            // Starts with no conditions, and each supplied query value below adds one. An omitted
            // or empty value leaves that dimension unfiltered.
            var auditLogFilter = new AuditLogFilter();

            if (!string.IsNullOrEmpty(logType))
            {
                // A supplied value that EnumParser cannot map to LogType rejects the whole request
                // instead of being ignored; the two filters below behave the same way.
                if(!EnumParser.TryParse<LogType>(logType, out var logTypeValue))
                {
                    return BadRequest();
                }

                auditLogFilter.AddLogTypeFilter(logTypeValue);
            }

            if (!string.IsNullOrEmpty(categoryType))
            {
                if (!EnumParser.TryParse<CategoryType>(categoryType, out var categoryTypeValue))
                {
                    return BadRequest();
                }

                auditLogFilter.AddCategoryTypeFilter(categoryTypeValue);
            }

            if (!string.IsNullOrEmpty(logLevel))
            {
                if (!EnumParser.TryParse<AuditLogLevel>(logLevel, out var logLevelValue))
                {
                    return BadRequest();
                }

                auditLogFilter.AddLogLevelFilter(logLevelValue);
            }

            // Example: GET api/Audit/10/25?logLevel=X, with X a valid AuditLogLevel, sends
            // StartIndex 10, Count 25 and a filter holding only that level.
            var enumerateLogsQueryResponse = await _mediator.Send(new EnumerateLogsQueryRequest
            {
                Count = countValue,
                StartIndex = startIndexValue,
                AuditLogFilter = auditLogFilter,
            }, cancellationToken).ConfigureAwait(false);

            return enumerateLogsQueryResponse.Result switch
            {
                EnumerateLogsQueryResponse.ResultType.Success => Ok(enumerateLogsQueryResponse),
                EnumerateLogsQueryResponse.ResultType.Error => BadRequest(enumerateLogsQueryResponse),
                EnumerateLogsQueryResponse.ResultType.InternalError => StatusCode(500, enumerateLogsQueryResponse),
                _ => throw new ArgumentOutOfRangeException(nameof(EnumerateLogsQueryResponse.Result))
            };
        }
    }
}
