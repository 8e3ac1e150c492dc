/*
 * Declares event-bus requests and replies for reading, importing and updating the single sign-on
 * configuration. The read request carries no fields at all. The update request names the calling
 * user alongside the change request.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

#region Requests

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
sealed class GetSsoConfigurationRpcEvent : EventBusInternalMessage
{
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
sealed class GetSsoConfigurationRpcResponse : RpcResponse
{
    public SsoConfigDto? SsoConfig { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
sealed class ImportSsoConfigurationRpcEvent : EventBusInternalMessage
{
    /// <summary>
    /// Import takes the SsoConfig type from the database library, while the read reply returns an
    /// SsoConfigDto.
    /// </summary>
    public required SsoConfig SsoConfig { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
sealed class ImportSsoConfigurationRpcResponse : RpcResponse
{
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
sealed class UpdateSsoConfigurationRpcEvent : EventBusInternalMessage
{
    /// <summary>
    /// The user id travels next to the change request, kept separate from the command data itself.
    /// </summary>
    public required string UserId { get; set; }
    public required UpdateSsoConfigCommandRequest UpdateRequest { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
sealed class UpdateSsoConfigurationRpcResponse : RpcResponse
{
    /// <summary>
    /// Returns the command response type rather than an SsoConfigDto.
    /// </summary>
    public UpdateSsoConfigCommandResponse? SsoConfigResponse { get; set; }
}

#endregion
