/*
 * Base for auditors that holds the acting user. The constructor rejects null, so subclasses read
 * CurrentUser without checking.
 */
using jalridex.mdcs.models;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    internal abstract class AuditorBase
    {
        protected readonly User CurrentUser;

        protected AuditorBase(User currentUser)
        {
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }
    }
}
