/*
 * Applies an exponential back-off after failed logins, kept in the user's AccountSecurity record
 * through IUserProvider. Each failure doubles the delay, starting at one second, and stamps the
 * failure time, while a reset clears both values. The account counts as temporarily disabled until
 * the failure time plus the delay, and GetWaitTime reports the time that remains.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

// ReSharper disable once CheckNamespace
namespace jalridex.mdcs.api.gateway
{
    internal sealed class LoginDelayHandler : ILoginDelayHandler
    {
        private readonly IUserProvider _userProvider;
        
        public LoginDelayHandler(IUserProvider userProvider)
        {
            _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
        }

        public async Task IncreaseLoginDelayTime(User user, CancellationToken cancellationToken)
        {
            // Doubling from the stored delay gives 0 to 1 s, then 1 s to 2 s, then 2 s to 4 s, so
            // after n failures in a row the delay is 2^(n-1) seconds.
            TimeSpan newDelay = user.AccountSecurity.IncrementalDelay == TimeSpan.Zero
                ? TimeSpan.FromSeconds(1)
                : user.AccountSecurity.IncrementalDelay * 2;
            var accountSecurity =
                new AccountSecurity {IncrementalDelay = newDelay, FailedLoginDate = DateTime.UtcNow};
            await _userProvider.Update(user.Id, UserUpdateDefinitions.AccountSecurity(accountSecurity), cancellationToken)
                .ConfigureAwait(false);
        }

        public async Task ResetLoginDelayTime(User user, CancellationToken cancellationToken)
        {
            // MinValue with a zero delay puts the unlock time in the past, so
            // IsAccountTemporarilyDisabled returns false afterwards.
            await _userProvider.Update(user.Id, UserUpdateDefinitions.AccountSecurity(new AccountSecurity
            {
                FailedLoginDate = DateTime.MinValue,
                IncrementalDelay = TimeSpan.Zero
            }), cancellationToken).ConfigureAwait(false);
        }

        private static TimeSpan GetWaitTimeUntilTryingAgain(User user)
        {
            // Turns negative once the delay has passed.
            return user.AccountSecurity.FailedLoginDate + user.AccountSecurity.IncrementalDelay -
                   DateTime.UtcNow;
        }

        public bool IsAccountTemporarilyDisabled(User user)
        {
            return DateTime.UtcNow < user.AccountSecurity.FailedLoginDate + user.AccountSecurity.IncrementalDelay;
        }

        public Dictionary<string, string> GetWaitTime(User user)
        {
            TimeSpan timeSpanDelay = GetWaitTimeUntilTryingAgain(user);
            // The cast truncates toward zero, so 90 s remaining gives 1 minute, while 59 s gives 0
            // and falls through to seconds.
            int timeToWaitInMinutes = (int) timeSpanDelay.TotalMinutes;
            if (timeToWaitInMinutes != 0)
            {
                string minutesToWaitUntilTryingAgain =
                    timeToWaitInMinutes.ToString(CultureInfo.InvariantCulture);
                return new Dictionary<string, string>
                {
                    {
                        "minutesToWaitUntilTryingAgain", minutesToWaitUntilTryingAgain
                    }
                };
            }

            // Under a minute the whole seconds are sent, e.g. 42.7 s gives "42". A delay that has
            // already passed gives zero or a negative count.
            string secondsToWaitUntilTryingAgain =
                ((int) timeSpanDelay.TotalSeconds).ToString(CultureInfo.InvariantCulture);
            
            return new Dictionary<string, string>
            {
                {
                    "secondsToWaitUntilTryingAgain", secondsToWaitUntilTryingAgain
                }
            };
        }
    }
}
