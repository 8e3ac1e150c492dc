using System;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.singlesignon;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Represents a response to a request to retrieve the SSO configuration
/// </summary>
[Serializable]
public sealed class GetSsoConfigQueryResponse : Response
{
    /// <summary>
    /// Retrieved SSO configuration
    /// </summary>
    public SsoConfigDto? SsoConfig { get; set; }

    /// <summary>
    /// Enumerates the result the Handler had when processing the GetSsoConfigQueryRequest
    /// </summary>
    public new ResultType Result { get; init; }
    
    /// <summary>
    /// Describes the result the Handler had when processing the GetSsoConfigQueryRequest
    /// </summary>
    public enum ResultType
    {
        /// <summary>
        /// The SSO configuration has been successfully retrieved.
        /// </summary>
        Success,

        /// <summary>
        /// The SSO configuration could not be found.
        /// </summary>
        /// <remarks>This result means that no SSO configuration exists. </remarks>
        NotFound
    }
}
