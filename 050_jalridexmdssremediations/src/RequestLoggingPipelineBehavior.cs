using MediatR;
using jalridex.mdcs.common;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents a custom pipeline behavior for logging MediatR requests.
/// </summary>
/// <typeparam name="TRequest">The type of MediatR request.</typeparam>
/// <typeparam name="TResponse">The type of MediatR response.</typeparam>
public sealed class RequestLoggingPipelineBehavior<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
    where TRequest : class
    where TResponse : class
{
    /// <summary>
    /// Handles the request and response logging for MediatR requests.
    /// </summary>
    /// <param name="request">The MediatR request.</param>
    /// <param name="next">The next request handler delegate.</param>
    /// <param name="cancellationToken">A token to support cancellation.</param>
    /// <returns>A task that represents the request handling operation.</returns>
    public async Task<TResponse> Handle(TRequest request, RequestHandlerDelegate<TResponse> next, CancellationToken cancellationToken)
    {
        // The name comes from the generic type argument, not from the runtime type of the request
        // instance.
        string requestName = typeof(TRequest).Name;

        // The whole remaining pipeline, including the handler, runs inside the measurement, so the
        // logged time covers everything after this behavior at Information level.
        return await TimeMeasure.Measure(
            new TemplateLog("processing request {requestName}", [requestName]),
            async () => await next(),
            LogEventLevel.Information
        );
    }
}
