using System.Runtime.Serialization;
using MediatR;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Define a request for importing Core settings.
/// </summary>
public sealed class ImportSettingsCommandRequest : IRequest<ImportSettingsCommandResponse>
{
    /// <summary>
    /// Json config of Core.
    /// </summary>
    internal string JsonConfiguration { get; init; }

    /// <summary>
    /// The user id which triggered this request.
    /// </summary>
    internal string RequestUserId { get; init; }
}

/// <summary>
/// Contains the response of <see cref="ImportSettingsCommandRequest"/>.
/// </summary>
[DataContract]
public sealed class ImportSettingsCommandResponse : RestResponse
{
    /// <summary>
    /// Provides a result type after executing an <see cref="ImportSettingsCommandRequest"/>.
    /// </summary>
    internal ResultType Result { get; init; }

    /// <summary>
    /// Whether SMTP settings are imported or not.
    /// </summary>
    internal bool AreSmtpSettingsImported { get; init; }

    /// <summary>
    /// Whether license is imported or not.
    /// </summary>
    internal bool IsLicenseImported { get; init; }

    /// <summary>
    /// The activation informations.
    /// </summary>
    internal ActivationDto ActivationDto { get; init; }

    /// <summary>
    /// Define a result type after executing an <see cref="ImportSettingsCommandRequest"/>.
    /// </summary>
    internal enum ResultType
    {
        /// <summary>
        /// Type for an <see cref="ImportSettingsCommandResponse"/> which indicates that the command executed successfully.
        /// </summary>
        Success,

        /// <summary>
        /// Type for an <see cref="ImportSettingsCommandResponse"/> which indicates that the command failed to upgrade config file.
        /// </summary>
        FailedToUpgradeConfigFile,

        /// <summary>
        /// Type for an <see cref="ImportSettingsCommandResponse"/> which indicates that the command failed because the request to import Core settings has an empty body.
        /// </summary>
        FailedRequestBodyIsEmpty,

        /// <summary>
        /// Type for an <see cref="ImportSettingsCommandResponse"/> which indicates that the command failed to activate license.
        /// </summary>
        FailedToActivateLicense,

        /// <summary>
        /// Type for an <see cref="ImportSettingsCommandResponse"/> which indicates that the command failed to deserialize config file.
        /// </summary>
        FailedToDeserializeConfigFile,

        /// <summary>
        /// Type for an <see cref="ImportSettingsCommandResponse"/> which indicates that the config file is of a version no longer supported.
        /// </summary>
        FailedOutdatedVersion,
    }
}
