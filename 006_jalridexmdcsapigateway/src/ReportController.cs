/*
 * Answers report requests by turning query-string or route values into MediatR query requests and
 * mapping each response's result type to an HTTP status. The scans report gathers filter, date,
 * sort and paging values into one filter object. The chart endpoint sends only a storage id and a
 * chart type. In both, Success answers 200, Error answers 400, and any other result type throws.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using jalridex.mdcs.data.layer;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Swashbuckle.AspNetCore.Annotations;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Only this read-only policy guards both actions; neither adds a policy of its own.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [Authorize(Policy = "HasReadOnlyPrivileges")]
    [SwaggerTag("Generate reports")]
    public sealed class ReportController : ControllerBase
    {
        private readonly IMediator _mediator;
        
        public ReportController(IMediator mediator)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        /// <summary>
        /// Get determined scans reports
        /// </summary>
        [HttpGet]
        [SwaggerOperation("Get scans report")]
        public async Task<ActionResult<GetScansReportQueryResponse>> GetScansReport([FromQuery] string storageId,
                                                                                 [FromQuery] string name,
                                                                                 [FromQuery] IEnumerable<ScanTypeFilter> scanTypesFilter,
                                                                                 [FromQuery] IEnumerable<ScanStateFilter> scanStatesFilter,
                                                                                 [FromQuery] string startDate,
                                                                                 [FromQuery] string endDate,
                                                                                 [FromQuery] SortDirectionFilter? sortDirectionFilter,
                                                                                 [FromQuery] int? startIndex,
                                                                                 [FromQuery] int? count,
                                                                                 CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The list filters bind from repeated query keys; for example,
            // scanTypesFilter=A&scanTypesFilter=B gives two entries. Omitted sort and paging
            // values stay null and are passed on as null, so any defaults belong to the filter or
            // the handler. A date is parsed only when it is present and non-empty, otherwise it
            // becomes null. The ! only silences the nullable warning after the emptiness check.
            var restResponse = await _mediator.Send(new GetScansReportQueryRequest
            {
                ScansReportFilter = new ScansReportFilter(storageId,
                name,
                scanTypesFilter,
                scanStatesFilter,
                string.IsNullOrEmpty(startDate) ? null : DateParser.Parse(startDate!),
                string.IsNullOrEmpty(endDate) ? null : DateParser.Parse(endDate!),
                sortDirectionFilter,
                startIndex,
                count
                    )
            }, cancellationToken).ConfigureAwait(false);

            // Only two result types are expected here. A new RestResponse.ResultType value would
            // throw rather than reach the client as a status code.
            return restResponse.Result switch
            {
                RestResponse.ResultType.Success => Ok(restResponse),
                RestResponse.ResultType.Error =>  BadRequest(restResponse),
                _ => throw new ArgumentOutOfRangeException(nameof(restResponse.Result))
            };
        }

        /// <summary>
        /// Get scans report chart
        /// </summary>
        [HttpGet("chart/{storageId}/{chartType}")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<ActionResult<GetScansChartDataQueryResponse>> GetScansChartData(string storageId, ChartType chartType, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Both values come from route segments, so a chartType that does not bind to the enum
            // leaves an invalid model state, which ApiController turns into a 400 before this
            // point. IgnoreApi keeps this endpoint out of the generated API description, but it is
            // still routed and authorized like the report.
            var restResponse = await _mediator.Send(new GetScansChartDataQueryRequest
            {
                StorageId = storageId, ChartType = chartType
            }, cancellationToken).ConfigureAwait(false);

            // Uses the same two-way mapping as the scans report, so both endpoints report failures
            // the same way.
            return restResponse.Result switch
            {
                RestResponse.ResultType.Success => Ok(restResponse),
                RestResponse.ResultType.Error =>  BadRequest(restResponse),
                _ => throw new ArgumentOutOfRangeException(nameof(restResponse.Result))
            };
        }
    }
}
