/*
 * Parameterless validation command; unlike the activation commands, it carries no UserInfo.
 */
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdcs.license.client;

public sealed class ValidateLicenseCommandRequest : IRequest<ValidateLicenseCommandResponse>, IBlockDuringReEncryption;
