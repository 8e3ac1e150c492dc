/*
 * Result type of connection checks, using HandlerResponse's members unchanged.
 */
using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning;

public sealed class ValidateMdCoreConnectionResponse : HandlerResponse;
