using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.common;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public class HandlerResponse
{
    public enum ResultType
    {
        /// <summary>
        /// The numeric values can be serialized, so existing numbers should keep their meaning.
        /// </summary>
        Success = 0, //Operation was executed successfully

        Error = 1, //Handler lacks the ability to satisfy this request due to business rules validation

        InternalError = 2, //Handler lacks the ability to satisfy this request due to infrastructure error/bug

        NotFound = 3 //Resource was not found
    }
    public ResultType Result { get; set; }

    /// <summary>
    ///     Error message resource key
    /// </summary>
    public string? ResponseKey { get; set; }

    public string? ResponseMessage { get; set; }

    /// <summary>
    /// Initialized empty, so it is never null unless a caller sets it to null.
    /// </summary>
    public Dictionary<string, string> ResponseMessageParams { get; init; } = [];

    public Exception? Exception { get; set; }
}
