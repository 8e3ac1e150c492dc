/*
 * Maps each EmailNotificationType to a newly constructed email builder. Each builder gets only the
 * providers it needs from the five injected once in the constructor. A new builder is created on
 * every call, while the providers are shared by all of them, so builders hold no state across
 * calls.
 */
using System;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.smtp;

namespace jalridex.mdcs.notification.service
{
    /// <inheritdoc cref="IEmailBuilderFactory" />
    public sealed class EmailBuilderFactory : IEmailBuilderFactory
    {
        private readonly IScanProvider _scanProvider;
        private readonly IStorageProvider _storageProvider;
        private readonly IFileProvider _fileProvider;
        private readonly IUserProvider _userProvider;
        private readonly IEmailTemplateBuilder _emailTemplateBuilder;

        public EmailBuilderFactory(
            IScanProvider scanProvider,
            IStorageProvider storageProvider,
            IFileProvider fileProvider,
            IUserProvider userProvider,
            IEmailTemplateBuilder emailTemplateBuilder)
        {
            _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
            _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
            _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
            _emailTemplateBuilder = emailTemplateBuilder ?? throw new ArgumentNullException(nameof(emailTemplateBuilder));
        }

        /// <summary>
        /// Seven types are handled. Any other value, including an undefined enum number, throws
        /// ArgumentOutOfRangeException with no parameter name or message.
        /// </summary>
        public IEmailBuilderService CreateEmailBuilderService(EmailNotificationType emailType)
        {
            // Only ReportGenerated receives the scan provider and only NewUserRequestProcessed the
            // user provider; the storage and file providers go to ReportGenerated and BlockedFile.
            return emailType switch
            {
                EmailNotificationType.ReportGenerated => new ReportGeneratedEmailBuilder(
                    _scanProvider,
                    _storageProvider,
                    _fileProvider,
                    _emailTemplateBuilder),
                EmailNotificationType.NewUserRegistered => new NewUserRegisteredEmailBuilder(
                    _emailTemplateBuilder),
                EmailNotificationType.NewUserRequestProcessed => new NewUserRequestProcessedEmailBuilder(
                    _userProvider,
                    _emailTemplateBuilder),
                EmailNotificationType.ResetPassword => new ResetPasswordEmailBuilder(
                    _emailTemplateBuilder),
                EmailNotificationType.ResetPasswordCompleted => new ResetPasswordCompletedEmailBuilder(
                    _emailTemplateBuilder),
                EmailNotificationType.BlockedFile => new BlockedFileEmailBuilder(
                    _storageProvider,
                    _fileProvider,
                    _emailTemplateBuilder),
                EmailNotificationType.UpdatedUser => new UpdatedUserEmailBuilder(
                    _emailTemplateBuilder),
                _ => throw new ArgumentOutOfRangeException()
            };
        }
    }
}
