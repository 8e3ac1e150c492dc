/*
 * Handles an on-demand reprocess RPC event by resolving services in a scope tied to the event's
 * tenant and loading the scan from a cache. It then checks that the requested workflow may start
 * on that scan's storage. If the check passes, it sends the event's fields plus the loaded scan to
 * MediatR as an OnDemandReprocessCommandRequest and maps the command result back into an RPC
 * response. A missing scan, a failed validation or an exception raised after scope creation each
 * come back as an error response.
 */
using Microsoft.Extensions.DependencyInjection;
using MediatR;
using Microsoft.Extensions.Logging;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files")]
internal partial class OnDemandReprocessEventHandler(IServiceScopeFactory serviceScopeFactory, ILogger<OnDemandReprocessEventHandler> logger)
    : IEventHandler<OnDemandReprocessEvent, OnDemandReprocessRpcResponse>
{
    async public Task<OnDemandReprocessRpcResponse> Handle(OnDemandReprocessEvent eventMessage, CancellationToken cancellationToken = default)
    {
        // This check runs before the scope and the try block exist, so a token already cancelled
        // throws out of the handler instead of producing an error response.
        cancellationToken.ThrowIfCancellationRequested();

        // Scope creation sits outside the try block, so a failure here propagates to the caller.
        // Disposing the scope at method exit ends the lifetime of the mediator and the cached
        // provider resolved from it.
        using var tempScope = serviceScopeFactory.CreateScopeForTenant(eventMessage.TenantId);
        var mediator = tempScope.ServiceProvider.GetRequiredService<IMediator>();
        try
        {
            var cachedProvider = tempScope.ServiceProvider.GetRequiredService<ICachedProvider<ScanDto>>();
            var scan = await cachedProvider.GetById(eventMessage.ScanId, cancellationToken);
            if (scan == null)
            {
                LogScanNotFound(eventMessage.ScanId);
                return new OnDemandReprocessRpcResponse() { Result = RpcResponse.ResultType.Error, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "An error occurred" };
            }

            var workflowStartValidatorRequest = new WorkflowScanStartValidatorRequest()
            {
                WorkflowId = eventMessage.WorkflowId,
                StorageId = scan.StorageId
            };
            var workflowValidatorResponse = await mediator.Send(workflowStartValidatorRequest, cancellationToken);
            // Any result other than Successful is passed on with the validator's own key, message
            // and parameters, so the caller sees why the workflow could not start.
            if (workflowValidatorResponse.Result != jalridex.mdcs.common.HandlerResponse.ResultType.Successful)
            {
                return new OnDemandReprocessRpcResponse()
                {
                    Result = RpcResponse.ResultType.Error,
                    ResponseKey = workflowValidatorResponse.ResponseKey,
                    ResponseMessage = workflowValidatorResponse.ResponseMessage,
                    ResponseMessageParams = workflowValidatorResponse.ResponseMessageParams
                };
            }

            var request = new OnDemandReprocessCommandRequest()
            {
                Scan = scan,
                WorkflowId = eventMessage.WorkflowId,
                StorageProtocolType = eventMessage.StorageProtocolType,
                Passwords = eventMessage.Passwords,
                FileEnumerationFilter = eventMessage.FileEnumerationFilter,
                ReprocessType = eventMessage.ReprocessType,
                FileIds = eventMessage.FileIds,
                UserInfo = eventMessage.UserInfo
            };
            
            var response = await mediator.Send(request, cancellationToken);
            // Result is converted by an enum cast, which maps by underlying numeric value, so the
            // two result enums must keep matching numbering.
            return new OnDemandReprocessRpcResponse()
            {
                Result = (RpcResponse.ResultType)response.Result,
                ResponseKey = response.ResponseKey,
                ResponseMessage = response.ResponseMessage,
                ResponseMessageParams = response.ResponseMessageParams
            };
        }
        catch (Exception ex)
        {
            // This catch also covers an OperationCanceledException thrown after the scope exists,
            // so a cancellation mid-flight is logged through the static Serilog logger and
            // returned as the generic error.
            Log.Error(ex, "Unable to process on-demand reprocess event for scan {ScanId}", eventMessage.ScanId);
            return new OnDemandReprocessRpcResponse() { Result = RpcResponse.ResultType.Error, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "An error occurred" };
        }
    }

    [LoggerMessage(Level = LogLevel.Error, Message = "Scan with ID {ScanId} not found.")]
    private partial void LogScanNotFound(string scanId);
}
