/*
 * MediatR request carrying a license activation key to import; the key is fixed at construction
 * and read-only.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

internal sealed class ImportLicenseActivationCommandRequest : IRequest<ImportSettingsCommandResponse>
{
    public ImportLicenseActivationCommandRequest(string activationKey)
    {
        ActivationKey = activationKey;
    }

    internal string ActivationKey { get; }
}
