/*
 * Builds commands for email notification config, retention config, and reverting an encrypted
 * file. The revert command is identified by a file id and a user id.
 */
namespace jalridex.mdcs.api.gateway
{
    public interface ICommandFactory
    {
        IUpdateEmailNotificationsConfigCommand UpdateEmailNotificationsConfigCommand(EmailNotificationsConfigParameters emailNotificationsConfigParameters);
        IUpdateRetentionConfigCommand UpdateRetentionConfigCommand(RetentionConfigParameters updateRetentionConfigParameters);
        IRevertEncryptedFileCommand RevertEncryptedFileCommand(string fileId, string userId);
    }
}
