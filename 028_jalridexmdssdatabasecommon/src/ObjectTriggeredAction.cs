/*
 * Holds one triggered action's type and status; File keeps a collection of these in a jsonb
 * column.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public sealed class ObjectTriggeredAction
{
    public TriggeredActionStatus ActionStatus { get; set; }
    public TriggeredActionType TriggeredActionType { get; init; }
}
