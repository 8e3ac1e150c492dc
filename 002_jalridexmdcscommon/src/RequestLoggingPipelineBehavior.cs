/*
 * MediatR pipeline step that runs the next handler inside TimeMeasure.Measure, at Information
 * level with a template naming the request type, and logs an Error for results other than Success.
 */
using MediatR;
using Serilog;
using Serilog.Events;

namespace jalridex.mdcs.common;

public sealed class RequestLoggingPipelineBehavior<TRequest, TResponse>
    :IPipelineBehavior<TRequest, TResponse> 
    where TRequest : class
    where TResponse : HandlerResponse
{
    public async Task<TResponse> Handle(TRequest request, RequestHandlerDelegate<TResponse> next,
        CancellationToken cancellationToken)
    {
        var requestName = typeof(TRequest).Name;

        return await TimeMeasure.Measure(new TemplateLog("processing request {requestName}", [requestName]),
            async () =>
            {
                var response = await next();

                // Every other result, including Warning or NoData, is logged at Error; the
                // response itself is still returned unchanged.
                if (response.Result != HandlerResponse.ResultType.Success)
                    Log.Error(
                        "Completed request {requestName} with error (result - {handlerResult}  message - {resultHandlerMessage})",
                        requestName, response.Result.ToString(), response.ResponseMessage);

                return response;
            }, LogEventLevel.Information);
    }
}
