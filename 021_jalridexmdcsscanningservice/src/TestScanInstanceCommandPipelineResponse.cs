/*
 * Pipeline outcome, carried entirely by the HandlerResponse base members.
 */
using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning.service;

public sealed class TestScanInstanceCommandPipelineResponse : HandlerResponse
{
}
