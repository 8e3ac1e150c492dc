/*
 * Pushes the request's TraceIdentifier onto the Serilog log context as CorrelationId, so log
 * events from the rest of the pipeline carry it.
 */
using Microsoft.AspNetCore.Http;
using Serilog.Context;

namespace jalridex.mdss.identity.service;

internal sealed class RequestLogContextMiddleware
{
    private readonly RequestDelegate _next;

    public RequestLogContextMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public Task InvokeAsync(HttpContext context)
    {
        using (LogContext.PushProperty("CorrelationId", context.TraceIdentifier))
        {
            return _next(context);
        }
    }
}
