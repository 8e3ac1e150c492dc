/*
 * Carries only the inherited result fields of HandlerResponse.
 */
using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning;

public sealed class ValidateMdCloudApikeyResponse : HandlerResponse
{
}
