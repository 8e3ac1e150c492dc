/*
 * Stage of an encryption operation in logs: started, completed or failed.
 */
namespace jalridex.mdss.core.infrastructure;

public enum EncryptionLogAction
{
    Started,
    Completed,
    Failed,
}
