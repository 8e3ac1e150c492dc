// Stands in for the Box SDK (Box.V2): the API errors, with the HTTP status and Box error code.
using System.Net;

namespace Box.V2.Exceptions;

public sealed class BoxError
{
    public string Code { get; init; }
    public string Name { get; init; }
    public string Message { get; init; }
}

public class BoxException : Exception
{
    public BoxException(string message, BoxError error, HttpStatusCode statusCode) : base(message)
    {
        Error = error;
        StatusCode = statusCode;
    }

    public BoxError Error { get; }
    public HttpStatusCode StatusCode { get; }

    internal static BoxException Of(HttpStatusCode status, string code, string message) =>
        new(message, new BoxError { Code = code, Name = code, Message = message }, status);
}

public sealed class BoxConflictException<T> : BoxException
{
    public BoxConflictException(string message, BoxError error, IEnumerable<T> conflictingItems)
        : base(message, error, HttpStatusCode.Conflict)
    {
        ConflictingItems = conflictingItems;
    }

    public IEnumerable<T> ConflictingItems { get; }
}
