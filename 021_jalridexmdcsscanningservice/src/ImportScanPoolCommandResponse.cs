/*
 * Import outcome, with the new pool's id and any replaced default pool's id.
 */
using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning.service
{
    internal sealed class ImportScanPoolCommandResponse : HandlerResponse
    {
        internal string? ImportedScanPoolId { get; init; }
        internal string? ReplacedDefaultPoolId { get; init; }
    }
}
