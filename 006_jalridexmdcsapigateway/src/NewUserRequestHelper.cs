/*
 * Publishes a NewUserEvent on the event bus carrying the given user details and processing flags.
 * The activation date and the registration date are both set to the current UTC time when the
 * event is built, whatever isUserAccountActivated says. The method uses Publish rather than
 * PublishRpc, so no reply reaches the caller, and the token is only passed on to the bus.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.eventbus;

// ReSharper disable once CheckNamespace
namespace jalridex.mdcs.api.gateway
{
    internal sealed class NewUserRequestHelper : INewUserRequestHelper
    {
        private readonly IEventBusService _eventBusService;

        public NewUserRequestHelper(IEventBusService eventBusService)
        {
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        }

        public async Task PublishNewUserEvent(string userId, string userFullName, string userEmail, string userName,
            bool isUserRequestProcessed, bool isUserAccountActivated, string processedByUserId, CancellationToken cancellationToken)
        {
            await _eventBusService.Publish(new NewUserEvent
            {
                UserId = userId,
                UserEmail = userEmail,
                UserFullName = userFullName,
                UserName = userName,
                IsUserRequestProcessed = isUserRequestProcessed,
                ProcessedByUserId = processedByUserId,
                IsUserAccountActivated = isUserAccountActivated,
                AccountActivationDate = DateTime.UtcNow,
                AccountRegistrationDate = DateTime.UtcNow
            }, cancellationToken).ConfigureAwait(false);
        }
    }
}
