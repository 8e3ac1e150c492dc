/*
 * Progress of a decryption: not started, in progress, completed or failed.
 */
namespace jalridex.mdcs.models;

public enum DecryptStatus
{
    NotStarted,
    InProgress,
    Completed,
    Failed
}
