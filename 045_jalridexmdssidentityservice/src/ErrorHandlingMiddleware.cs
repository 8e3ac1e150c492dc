/*
 * Wraps the rest of the pipeline and turns exceptions that escape it into status codes. A
 * cancellation is logged as a warning and becomes 408; any other exception is logged as an error
 * and becomes 500. No response body is written.
 */
using Microsoft.AspNetCore.Http;
using Serilog;

namespace jalridex.mdss.identity.service;

internal sealed class ErrorHandlingMiddleware
{
    private readonly RequestDelegate _next;

    public ErrorHandlingMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task Invoke(HttpContext context)
    {
        try
        {
            await _next(context);
        }
        catch (OperationCanceledException exception)
        {
            Log.Warning(exception, "Request was cancelled");
            context.Response.StatusCode = 408;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            Log.Error(exception, "An unhandled exception has occurred");
            context.Response.StatusCode = 500;
        }
    }
}
