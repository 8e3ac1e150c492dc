/*
 * Offline activation command: the uploaded license file as an IFormFile, plus the acting user's
 * UserInfo from LogRequest.
 */
using Microsoft.AspNetCore.Http;
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdcs.license.client;

public sealed class OfflineActivationCommandRequest : LogRequest, IRequest<OfflineActivationCommandResponse>, IBlockDuringReEncryption
{
    public required IFormFile LicenseContent { get; init; }
}
