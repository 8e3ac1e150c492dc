/*
 * Loads the single stored email notifications configuration and maps it into a response DTO. When
 * no configuration is stored, it returns a NotFound result carrying a message key and text instead
 * of throwing. When a configuration exists, each of its three notification sections is handed to
 * its own converter and the results are combined into one Success response.
 */
namespace jalridex.mdcs.api.gateway
{
    using jalridex.mdcs.data.layer;
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Models = jalridex.mdcs.models;

    internal sealed class GetEmailNotificationsDtoQuery : IGetEmailNotificationsConfigDtoQuery
    {
        #region Private members

        private readonly IEmailNotificationsProvider _emailNotificationsProvider;

        #endregion

        #region Constructors

        public GetEmailNotificationsDtoQuery(IEmailNotificationsProvider emailNotificationsProvider)
        {
            _emailNotificationsProvider = emailNotificationsProvider ?? throw new ArgumentNullException(nameof(emailNotificationsProvider));
        }

        #endregion

        #region Public methods

        public async Task<EmailNotificationsConfigDto> Execute(CancellationToken cancellationToken = default)
        {
            // Cancellation is checked before the provider is called; after this, honouring the
            // token is left to GetFirst.
            cancellationToken.ThrowIfCancellationRequested();

            Models.EmailNotificationsConfig emailNotifications = await _emailNotificationsProvider.GetFirst(cancellationToken).ConfigureAwait(false);

            // A null from GetFirst means no configuration record exists, and the caller receives
            // NotFound rather than an exception.
            if (emailNotifications == null)
            {
                return new EmailNotificationsConfigDto
                {
                    Result = EmailNotificationsConfigDto.ResultType.NotFound,
                    ResponseKey = "REST_API_MSG_EMAIL_NOTIFICATIONS_CONFIG_NOT_FOUND",
                    ResponseMessage = "We were unable to retrieve the notifications configuration. Email notifications configuration could not be found"
                };
            }

            // The three sub-configurations are passed to their converters as they are, so any null
            // handling for a missing section is up to those converters.
            return new EmailNotificationsConfigDto
            {
                Result = EmailNotificationsConfigDto.ResultType.Success,
                GeneratedReportNotificationsConfig = GeneratedReportNotificationsConfigConverter.ToGeneratedReportNotificationsConfigDto(emailNotifications.GeneratedReportNotificationsConfig),
                UserRequestNotificationsConfig = UserRequestNotificationsConfigConverter.ToUserRequestNotificationsConfigDto(emailNotifications.UserRequestNotificationsConfig),
                BlockedFileNotificationsConfig = BlockedFileNotificationsConfigConverter.ToBlockedFileNotificationsConfigDto(emailNotifications.BlockedFileNotificationsConfig)
            };
        }

        #endregion
    }
}
