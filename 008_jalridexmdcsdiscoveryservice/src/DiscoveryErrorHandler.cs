/*
 * Handles a failed webhook-driven object discovery. It either republishes the discovery event
 * after a short wait or, once the retry limit is reached, logs the exception and records the
 * object as failed. The retry count travels inside WebHookMetadata, which is serialized to JSON
 * into the republished event, so each republish carries the incremented count on to the next
 * attempt.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using File = jalridex.mdcs.models.File;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using jalridex.mdcs.eventbus;

namespace jalridex.mdcs.discovery.service
{
    /// <summary>
    /// Json.NET serializes this into the event's Metadata string, and RetryCount is the attempt
    /// counter carried between deliveries.
    /// </summary>
    [DataContract]
    public sealed class WebHookMetadata
    {
        [DataMember]
        public string ObjectPath { get; set; }

        [DataMember]
        public int RetryCount { get; set; }
    }

    public sealed class RetryDiscoveryObjectData
    {
        internal Scan Scan { get; init; }
        internal Storage Storage { get; init; }
        internal WebHookMetadata WebHookMetadata { get; init; }
        internal Exception Exception { get; init; }
    }

    internal sealed class DiscoveryErrorHandler : IDiscoveryErrorHandler
    {
        private readonly IEventBusService _eventBusService;
        private readonly IProcessLogService _processLogService;

        public DiscoveryErrorHandler(IEventBusService eventBusService, IProcessLogService processLogService)
        {
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
            _processLogService = processLogService ?? throw new ArgumentNullException(nameof(processLogService));
        }

        public async Task Retry(RetryDiscoveryObjectData retryDiscoveryObjectData,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // With the limit of 2, metadata arriving with RetryCount 0 is republished with 1, and
            // then with 2. When 2 arrives, the handler stops here, which allows two retries after
            // the first attempt. The failure record uses a File built from the object path alone.
            if (retryDiscoveryObjectData.WebHookMetadata.RetryCount >= 2)
            {
                ServiceLogger.LogException(LoggerName.File, $"Object ({retryDiscoveryObjectData.WebHookMetadata.ObjectPath}) discovery retry (Retry Over).", retryDiscoveryObjectData.Exception, LogLevel.Error);
                await _processLogService.LogObjectDiscoveredEventFailed(new File
                    { Path = retryDiscoveryObjectData.WebHookMetadata.ObjectPath }, retryDiscoveryObjectData.Scan,
                    retryDiscoveryObjectData.Storage, cancellationToken).ConfigureAwait(false);
                return;
            }

            // The count is incremented before serialization so the republished metadata carries
            // the new value. Changing the caller's object is how the count is passed on.
            retryDiscoveryObjectData.WebHookMetadata.RetryCount++;
            ServiceLogger.Log(LoggerName.File, $"Object ({retryDiscoveryObjectData.WebHookMetadata.ObjectPath}) discovery retry (Retry Count: {retryDiscoveryObjectData.WebHookMetadata.RetryCount})", LogLevel.Info);

            // The handler waits a fixed two seconds before republishing. If the token is cancelled
            // during the wait, the delay throws and nothing is republished.
            await Task.Delay(2_000, cancellationToken).ConfigureAwait(false);
            await _eventBusService.RePublishWebHookDiscoveryObjectEvent(new WebHookDiscoveryObjectEvent
            {
                ScanId = retryDiscoveryObjectData.Scan.Id,
                Metadata = JsonConvert.SerializeObject(retryDiscoveryObjectData.WebHookMetadata)
            }, cancellationToken).ConfigureAwait(false);
        }
    }
}
