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

        NotFound = 3, //Resource was not found

        // The other spellings that handlers use for the same four results.
        Ok = Success, OK = Success, SUCCESS = Success, Succeeded = Success, Successful = Success, Valid = Success,
        ERROR = Error, Failed = Error, FAILED = Error, Failure = Error, Fail = Error, FAIL = Error, OperationFailed = Error,
        InternalServerError = InternalError, Exception = InternalError, Fatal = InternalError,
        NOT_FOUND = NotFound, ResultFailedNotFound = NotFound, Fail_NotFound = NotFound,

        ValidationError = 4, //The request itself is not valid
        Invalid = ValidationError, INVALID = ValidationError, InvalidInput = ValidationError,
        BadRequest = ValidationError, Fail_BadRequest = ValidationError,
        UNAUTHORIZED = 5,
        NetworkError = 6,
        NotEnabled = 7,
        FailedButContinue = 8,
        Retriable = 9,
        Conflict = 10,
        Cancel = 11,
        Warning = 12,
        NoData = 13,
        FailedNoRetry = 14,
        Deleting = 15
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
