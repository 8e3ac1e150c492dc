/*
 * Reply carrying log entries as SerilogLogDto items together with a separate TotalCount.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.logging.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class RetrieveLogsRpcResponse : RpcResponse
{
    /// <summary>
    /// Entries has no initializer, so it stays null until assigned.
    /// </summary>
    public IEnumerable<SerilogLogDto> Entries { get; set; }

    /// <summary>
    /// TotalCount is a long kept apart from Entries, so it can report more than the number of
    /// entries returned.
    /// </summary>
    public long TotalCount { get; set; }
}
