/*
 * Base gateway exception that holds a readable message and its message key.
 */
namespace jalridex.mdcs.api.gateway
{
    internal class ApiGatewayException : Exception
    {
        public virtual string Message { get; init; }

        public string MessageKey { get; init; }
    }
}
