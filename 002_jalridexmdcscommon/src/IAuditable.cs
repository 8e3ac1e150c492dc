/*
 * Marks entities that carry creation and last-update timestamps; ExecuteAuditedUpdateAsync
 * requires it.
 */
using System;

namespace jalridex.mdcs.common;

public interface IAuditable
{
    DateTime? CreatedAt { get; set; }
    DateTime? LastUpdated { get; set; }
}
