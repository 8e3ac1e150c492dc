/*
 * Defines a query returning an EmailNotificationsConfigDto from Execute.
 */
namespace jalridex.mdcs.api.gateway
{
    public interface IGetEmailNotificationsConfigDtoQuery
    {
        Task<EmailNotificationsConfigDto> Execute(CancellationToken cancellationToken = default);
    }
}
