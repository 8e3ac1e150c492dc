/*
 * Validation outcome; HandlerResponse's result alone signals pass or fail.
 */
using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning.service
{
    internal sealed class ScanPoolValidatorResponse : HandlerResponse
    {
    }
}
