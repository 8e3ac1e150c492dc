/*
 * Wraps the rest of the request pipeline and, when a later step throws, writes a JSON body holding
 * ResponseKey and ResponseMessage.
 */
using System.Net;
using Newtonsoft.Json;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Turns the gateway's own failures into 400 with their message key and text; anything else is 500.
    /// </summary>
    public sealed class ErrorHandlingMiddleware
    {
        private readonly RequestDelegate _next;

        public ErrorHandlingMiddleware(RequestDelegate next) => _next = next;

        public async Task Invoke(HttpContext context)
        {
            try
            {
                await _next(context).ConfigureAwait(false);
            }
            catch (ApiGatewayException exception) when (!context.Response.HasStarted)
            {
                // Only runs while the response has not started. Once the response is under way the
                // exception keeps propagating, because the status can no longer change.
                await Write(context, HttpStatusCode.BadRequest, exception.MessageKey, exception.Message).ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is not OperationCanceledException && !context.Response.HasStarted)
            {
                // Cancellation is left to propagate. Other exceptions are logged at Error level,
                // and the client receives only the generic error key and message.
                ServiceLogger.LogException(LoggerName.ApiGateway, "Unhandled request failure", exception, LogLevel.Error);
                await Write(context, HttpStatusCode.InternalServerError, RestResponse.Error.ResponseKey, RestResponse.Error.ResponseMessage).ConfigureAwait(false);
            }
        }

        private static Task Write(HttpContext context, HttpStatusCode statusCode, string key, string message)
        {
            context.Response.StatusCode = (int)statusCode;
            context.Response.ContentType = "application/json";
            // Serializes an anonymous object, so the JSON property names are ResponseKey and
            // ResponseMessage exactly as written.
            return context.Response.WriteAsync(JsonConvert.SerializeObject(new { ResponseKey = key, ResponseMessage = message }));
        }
    }
}
