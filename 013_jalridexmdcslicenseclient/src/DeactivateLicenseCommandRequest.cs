/*
 * Deactivation command with no fields of its own beyond the acting user's UserInfo.
 */
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdcs.license.client;

public sealed class DeactivateLicenseCommandRequest : LogRequest, IRequest<DeactivateLicenseCommandResponse>, IBlockDuringReEncryption;
