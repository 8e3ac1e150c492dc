/*
 * MediatR request carrying the MdCore base URL and API key to validate.
 */
using MediatR;

namespace jalridex.mdcs.scanning;

public sealed class ValidateMdCoreApikeyAndLicenseRequest : IRequest<ValidateMdCoreApikeyAndLicenseResponse>
{
    public required string MdCoreUrl { get; init; }

    public required string ApiKey { get; init; }
}
