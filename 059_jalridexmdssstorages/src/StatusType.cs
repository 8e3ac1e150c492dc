/*
 * Four statuses with implicit values, NotTested (0) through Error (3).
 */
namespace jalridex.mdss.storages;

public enum StatusType
{
    NotTested,
    Testing,
    Operational,
    Error
}
