/*
 * MediatR request with the base URL and API key to validate.
 */
using MediatR;

namespace jalridex.mdcs.scanning;

public sealed class ValidateMdCloudApikeyRequest : IRequest<ValidateMdCloudApikeyResponse>
{
    public required string Url { get; init; }
    public required string ApiKey { get; init; }
}
