/*
 * HandlerResponse carrying the stored OCM entry, which can only be set inside this assembly.
 */
using jalridex.mdcs.common;
using jalridex.mdss.database.common;

namespace jalridex.mdss.ocm;

public sealed class GetOcmQueryResponse : HandlerResponse
{
    public OcmInformation? OcmInformation { get; internal init; }
}
