/*
 * MediatR request carrying the webhook metadata and a storage client id or storage name to the
 * event-based real-time handler.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

internal sealed class WebhookEventBasedRtpCommandRequest : IRequest<WebhookEventBasedRtpCommandResponse>
{
    #region Init properties

    public WebHookMetadataRtp Metadata
    {
        get;
        init;
    } = null!;

    public string StorageClientId
    {
        get;
        init;
    } = null!;

    #endregion
}
