using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Standard response structure for RPC/RMI operations in the network event bus.
/// </summary>
/// <remarks>
/// This structure ensures consistent response formatting across microservices:
/// 
/// Service Side:
/// - Set the Result and, if needed, the message key, message text and parameters
/// - Serialize before RabbitMQ publishing
/// 
/// Client Side:
/// - Deserialize received messages
/// - Check Result for operation status
/// - Access error details if needed
/// 
/// Example Usage:
/// <code>
/// // Service Side - Success
/// var response = new RpcResponse
/// {
///     Result = RpcResponse.ResultType.Success
/// };
/// 
/// // Service Side - Error
/// var errorResponse = new RpcResponse
/// {
///     Result = RpcResponse.ResultType.Error,
///     ResponseMessage = "Invalid input"
/// };
/// 
/// // Client Side - Handling Response
/// var response = JsonSerializer.Deserialize&lt;RpcResponse&gt;(jsonString, jsonOptions);
/// if (response.Result != RpcResponse.ResultType.Success)
///     HandleError(response.ResponseMessage);
/// </code>
/// </remarks>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
[Serializable]
public class RpcResponse
{
    /// <summary>
    /// Represents the possible outcomes of an RPC operation
    /// </summary>
    /// <remarks>
    /// Standard result types for RPC/RMI operations:
    /// - Success: Operation completed successfully
    /// - Error: General operation failure (business logic)
    /// - InternalError: Service-level failure (unhandled exceptions)
    /// - NotFound: Requested resource doesn't exist
    /// </remarks>
    [Serializable]
    public enum ResultType
    {
        /// <summary>
        /// Operation completed successfully
        /// </summary>
        Success,

        /// <summary>
        /// General operation failure, typically used for business logic errors
        /// </summary>
        Error,

        /// <summary>
        /// Internal service/system error, used for unhandled exceptions and system failures
        /// </summary>
        InternalError,

        /// <summary>
        /// Requested resource was not found
        /// </summary>
        NotFound,

        // Other names the services use for the same four results.
        Ok = Success, OK = Success, SUCCESS = Success, Successful = Success, Succeeded = Success, Succeed = Success, ResultOk = Success,
        Failed = Error, Failure = Error, Fail = Error, Unsuccessful = Error, ResultFailed = Error,
        Unhandled = InternalError, InternalServerError = InternalError, ServerError = InternalError,
        FailedNotFound = NotFound, DataNotFound = NotFound,
        None = Success,

        // The number of HandlerResponse.ResultType.Cancel, so a cancelled handler result keeps its meaning.
        Cancelled = 11
    }

    /// <summary>
    /// Gets or sets the result status of the RPC operation
    /// </summary>
    public ResultType Result { get; set; }
    
    /// <summary>
    /// Gets or sets an optional message key when Result is not Success
    /// </summary>
    public string? ResponseKey { get; set; }
    
    /// <summary>
    /// Gets or sets an optional error message when Result is not Success
    /// </summary>
    /// <remarks>
    /// This message is used when the response directly contains the message text rather than a message key
    /// </remarks>
    public string? ResponseMessage { get; set; }

    /// <summary>
    /// Gets or sets an optional dictionary separated parameter to be used for localization
    /// </summary>
    public Dictionary<string, string> ResponseMessageParams { get; init; } = new Dictionary<string, string>();
}
