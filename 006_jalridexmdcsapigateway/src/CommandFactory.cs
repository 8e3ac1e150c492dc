/*
 * Builds command objects that update email-notification settings, update retention settings or
 * revert an encrypted file. Each command gets some of the services injected here, together with
 * the caller's arguments. Each call returns a new command. The factory keeps no per-call state, so
 * commands share only the injected services.
 */
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class CommandFactory : ICommandFactory
    {
        private readonly IRetentionProvider _retentionProvider;

        private readonly IEmailNotificationsProvider _emailNotificationsProvider;

        private readonly IEventBusService _eventBus;

        private readonly ICdrRevertBroadcaster _cdrRevertBroadcaster;

        private readonly IFileProvider _fileProvider;

        public CommandFactory(
            IRetentionProvider retentionProvider,
            IEmailNotificationsProvider emailNotificationsProvider,
            IEventBusService eventBus,
            ICdrRevertBroadcaster cdrRevertBroadcaster,
            IFileProvider fileProvider)
        {
            // Every dependency is checked here, so a missing registration fails when the factory
            // is built rather than later when a command runs.
            _retentionProvider = retentionProvider ?? throw new ArgumentNullException(nameof(retentionProvider));
            _emailNotificationsProvider = emailNotificationsProvider ?? throw new ArgumentNullException(nameof(emailNotificationsProvider));
            _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
            _cdrRevertBroadcaster = cdrRevertBroadcaster ?? throw new ArgumentNullException(nameof(cdrRevertBroadcaster));
            _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
        }

        public IUpdateEmailNotificationsConfigCommand UpdateEmailNotificationsConfigCommand(EmailNotificationsConfigParameters emailNotificationsConfigParameters)
        {
            return new UpdateEmailNotificationsConfigCommand(_emailNotificationsProvider, emailNotificationsConfigParameters);
        }

        public IUpdateRetentionConfigCommand UpdateRetentionConfigCommand(RetentionConfigParameters updateRetentionConfigParameters)
        {
            return new UpdateRetentionConfigCommand(_retentionProvider, updateRetentionConfigParameters);
        }

        public IRevertEncryptedFileCommand RevertEncryptedFileCommand(string fileId, string userId)
        {
            // Unlike the other two commands, the revert command gets three services: the event
            // bus, the broadcaster and the file provider. It also gets the file and user ids.
            return new RevertEncryptedFileCommand(_eventBus, _cdrRevertBroadcaster, _fileProvider, fileId, userId);
        }
    }
}
