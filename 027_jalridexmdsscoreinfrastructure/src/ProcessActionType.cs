/*
 * Stage of a process in logs; Empty aliases Started at 0.
 */
namespace jalridex.mdss.core.infrastructure;

public enum ProcessActionType
{
    Started,
    Completed,
    Failed,
    Cancelled,
    Stopped,
    Empty = Started
}
