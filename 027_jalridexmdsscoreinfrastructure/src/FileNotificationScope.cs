/*
 * Which files trigger notifications: blocked ones only or all files.
 */
namespace jalridex.mdss.core.infrastructure;

public enum FileNotificationScope
{
    BlockedFilesOnly,
    AllFiles,
}
