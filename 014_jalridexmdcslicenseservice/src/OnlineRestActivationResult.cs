using Newtonsoft.Json;

namespace jalridex.mdcs.license.service;

/// <summary>
/// Represents the result of an online rest activation.
/// </summary>
internal sealed class OnlineRestActivationResult
{
    /// <summary>
    /// Gets or sets the result type.
    /// </summary>
    /// <value>
    /// The result type.
    /// </value>
    public ResultType Result { get; init; }

    /// <summary>
    /// Gets or sets the license content in case of successful activation.
    /// </summary>
    /// <value>
    /// The license content.
    /// </value>
    public string? LicenseContent { get; init; }

    /// <summary>
    /// Gets or sets the error message in case of an error or failed action.
    /// </summary>
    /// <value>
    /// The error message.
    /// </value>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Represents a Result type.
    /// </summary>
    public enum ResultType
    {
        /// <summary>
        /// Indicates a successful result.
        /// </summary>
        Success,

        /// <summary>
        /// Indicates a failure due to an exception thrown.
        /// </summary>
        Error
    }
}
