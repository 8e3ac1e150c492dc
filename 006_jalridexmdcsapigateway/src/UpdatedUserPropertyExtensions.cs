/*
 * Gives each of three changed-user properties a readable label, for example FullName becomes "Full
 * Name". Any other value throws ArgumentOutOfRangeException carrying that value.
 */
using System;

namespace jalridex.mdcs.api.gateway
{
    internal static class UpdatedUserPropertyExtensions
    {
        public static string GetNameOfUpdatedUserProperty(this UpdatedUserProperty updatedUserProperty)
        {
            return updatedUserProperty switch
            {
                UpdatedUserProperty.FullName => "Full Name",
                UpdatedUserProperty.Password => "Password",
                UpdatedUserProperty.Email => "Email",
                _ => throw new ArgumentOutOfRangeException(nameof(updatedUserProperty), updatedUserProperty, null)
            };
        }
    }
}
