/*
 * Reads the first stored email notification configuration and updates it; no add or delete is
 * offered.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer
{
    public interface IEmailNotificationsProvider
    {
        Task<EmailNotificationsConfig> GetFirst(CancellationToken cancellationToken = default);
        Task<bool> Update(EmailNotificationsConfig emailNotificationsConfig, CancellationToken cancellationToken = default);
    }
}
