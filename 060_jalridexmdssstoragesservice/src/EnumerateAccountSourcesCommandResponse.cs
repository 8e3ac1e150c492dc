/*
 * Source enumeration result: the inherited HandlerResponse status plus the source strings copied
 * from the RPC reply. Sources is null when the reply carried none.
 */
using System;
using System.Collections.Generic;
using jalridex.mdcs.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
[Serializable]
public sealed class EnumerateAccountSourcesCommandResponse : HandlerResponse
{
    public IEnumerable<string>? Sources { get; set; }
}
