/*
 * Pushes decrypt-status updates to every client connected to FileHub, which requires an
 * authenticated user. It also supplies a handler that passes other hub events on unchanged.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Pushes file decrypt status to signed-in clients; clients only listen.
    /// </summary>
    [Authorize]
    public sealed class FileHub : Hub
    {
    }

    public sealed class FileDecryptionSignalREvent
    {
        public string FileId { get; init; }
        public DecryptStatus DecryptStatus { get; init; }
        /// <summary>
        /// Unlike the other two properties this one has a public setter, so it can be filled after
        /// the event is created.
        /// </summary>
        public RevertEncryptedFileDto RevertEncryptedFileDto { get; set; }
    }

    internal sealed class CdrRevertBroadcaster : ICdrRevertBroadcaster
    {
        private readonly IHubContext<FileHub> _hubContext;

        public CdrRevertBroadcaster(IHubContext<FileHub> hubContext) =>
            _hubContext = hubContext ?? throw new ArgumentNullException(nameof(hubContext));

        public async Task SendDecryptStatus(FileDecryptionSignalREvent fileDecryptionSignalREvent, CancellationToken cancellationToken = default)
        {
            try
            {
                // The method name becomes the client-side event name, so clients listen for
                // "SendDecryptStatus"; renaming this method changes the event.
                await _hubContext.Clients.All.SendAsync(nameof(SendDecryptStatus), fileDecryptionSignalREvent, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // Any send failure is rethrown as CdrRevertBroadcastException, so callers catch
                // one type. Cancellation passes through unwrapped.
                throw new CdrRevertBroadcastException(e);
            }
        }
    }

    public sealed class HubEvent
    {
        public string Name { get; init; }
        public object Payload { get; init; }
    }

    /// <summary>
    /// Hands a hub event on unchanged.
    /// </summary>
    internal sealed class HubEventHandlerFactory : IHubEventHandlerFactory
    {
        public IHubEventHandler CreateHubEventHandler(HubEvent hubEvent) => new PassThroughHubEventHandler(hubEvent);

        /// <summary>
        /// Captures the primary-constructor parameter. Handle returns an already completed task
        /// holding that same HubEvent instance on every call.
        /// </summary>
        private sealed class PassThroughHubEventHandler(HubEvent hubEvent) : IHubEventHandler
        {
            public Task<HubEvent> Handle(CancellationToken cancellationToken = default) => Task.FromResult(hubEvent);
        }
    }
}
