/*
 * Handles a webhook call for event-based real-time processing by checking a chain of preconditions
 * and, when all of them pass, publishing the raw metadata with the storage's real-time scan id on
 * the event bus. The storage is looked up first by client id and then by name. After that come
 * checks on the cached license flag for its vendor type, the storage's real-time settings, the
 * existence of its real-time scan and the metadata's JSON shape, in that order. The first failing
 * check returns a response with its own result type, key and message. Success returns a newly
 * generated correlation id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using MongoDB.Bson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus;
using Serilog;

namespace jalridex.mdcs.api.gateway;

internal class WebhookEventBasedRtpCommandHandler : IRequestHandler<WebhookEventBasedRtpCommandRequest, WebhookEventBasedRtpCommandResponse>
{
    private readonly IEventBusService _eventBusService;
    private readonly IStorageProvider _storageProvider;
    private readonly IScanProvider _scanProvider;
    private readonly ICacheHashService _cacheHashService;

    public WebhookEventBasedRtpCommandHandler
    (
        IEventBusService eventBusService,
        IStorageProvider storageProvider,
        IScanProvider scanProvider,
        ICacheServiceFactory cacheServiceFactory
    )
    {
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
        // Only the hash service made by the factory is kept; the factory itself is not stored.
        _cacheHashService = (cacheServiceFactory ?? throw new ArgumentNullException(nameof(cacheServiceFactory)))
                            .CreateHashService();
    }

    public async Task<WebhookEventBasedRtpCommandResponse> Handle(WebhookEventBasedRtpCommandRequest request, CancellationToken cancellationToken = new CancellationToken())
    {
        cancellationToken.ThrowIfCancellationRequested();

        // StorageClientId may hold either a client id or a storage name, so a miss here falls back
        // to a lookup by name.
        var storage = await _storageProvider.GetByClientId(request.StorageClientId, cancellationToken).ConfigureAwait(false);
        
        if (storage == null)
        {
            Log.Warning("Storage {storageClientId} could not be found by client id, searching by storage name", request.StorageClientId);
            storage = await _storageProvider.GetByName(request.StorageClientId, cancellationToken).ConfigureAwait(false);

            if (storage == null)
            {
                Log.Error("Storage {storageClientId} could not be found by client id, nor by storage name", request.StorageClientId);
            
                return new WebhookEventBasedRtpCommandResponse
                {
                    Result = WebhookEventBasedRtpCommandResponse.ResultType.NotFound,
                    ResponseKey = "REST_API_MSG_FAILED_STORAGE_NOT_FOUND",
                    ResponseMessage = "The storage could not be found."
                };
            }
            Log.Information("Storage {storageClientId} found by storage name", request.StorageClientId);
        }

        var storageLog = storage.GetLogInfo();

        // The license flag is read per vendor type, with the vendor type appended to a fixed cache
        // key prefix. A false value ends the call as Failed before any real-time or scan check
        // runs.
        var isLicenseValid = await _cacheHashService.Get<bool>($"MDSS-Cache-License-Validation.{storage.StorageType.VendorType}", cancellationToken).ConfigureAwait(false);
        if (!isLicenseValid)
        {
            Log.Warning("License is not valid. Webhook discovery cannot start for storage {Storage}.", storageLog);
            return new WebhookEventBasedRtpCommandResponse
            {
                Result = WebhookEventBasedRtpCommandResponse.ResultType.Failed,
                ResponseKey = "REST_API_MSG_WEBHOOK_FAILED_LICENSE_NOT_VALID",
                ResponseMessage = "Cannot process objects using Event Based RTP. The license is not valid for this storage type.",
            };
        }

        // A disabled real-time configuration and a handling type other than EventBased both map to
        // NotFound rather than Failed, and each has its own response key.
        if (!storage.ScanConfig.RealTimeScanConfig.IsEnabled)
        {
            Log.Information("Real Time Processing is not enabled for storage {Storage}", storageLog);
            return new WebhookEventBasedRtpCommandResponse
            {
                Result = WebhookEventBasedRtpCommandResponse.ResultType.NotFound,
                ResponseKey = "REST_API_MSG_FAILED_STORAGE_RTP_NOT_ENABLED",
                ResponseMessage = "Real-Time Process is not enabled."
            };
        }

        if (storage.ScanConfig.RealTimeScanConfig.HandlingType != RealTimeHandlingType.EventBased)
        {
            Log.Information("Real Time Processing not set to Event Based handling for storage {Storage}", storageLog);
            return new WebhookEventBasedRtpCommandResponse
            {
                Result = WebhookEventBasedRtpCommandResponse.ResultType.NotFound,
                ResponseKey = "REST_API_MSG_FAILED_STORAGE_RTP_NOT_EVENT_BASED",
                ResponseMessage = "Real-Time Process is enabled, but it is not set to Event Based."
            };
        }

        // The real-time scan is looked up by storage id, and its id is the only scan data the
        // published event carries.
        var scan = await _scanProvider.GetOneByScanTypeAndStorage(storage.Id, ScanType.RealTime, cancellationToken).ConfigureAwait(false);

        if (scan == null)
        {
            Log.Error("Real Time processing scan does not exist for storage {Storage}", storageLog);
            return new WebhookEventBasedRtpCommandResponse
            {
                Result = WebhookEventBasedRtpCommandResponse.ResultType.NotFound,
                ResponseKey = "REST_API_MSG_FAILED_STORAGE_RTP_SCAN_NOT_FOUND",
                ResponseMessage = "Real-Time Process scan could not be found."
            };
        }

        // Metadata is checked only after the storage and scan checks. An unknown storage therefore
        // reports NotFound even when the metadata is malformed.
        var isValid = IsValidJson(request.Metadata.SerializedEventMetadata);

        if (isValid == false)
        {
            Log.Error("Metadata is not a valid JSON");
            return new WebhookEventBasedRtpCommandResponse
            {
                Result = WebhookEventBasedRtpCommandResponse.ResultType.Failed,
                ResponseKey = "REST_API_MSG_FAILED_METADATA_NOT_VALID",
                ResponseMessage = "The metadata is not a valid JSON."
            };
        }

        // A new id is made for each call and returned to the caller.
        var correlationId = ObjectId.GenerateNewId().ToString();

        // The discovery service that takes this queue parses the metadata itself.
        await _eventBusService.Publish(new eventbus.WebHookDiscoveryObjectEvent
        {
            ScanId = scan.Id,
            Metadata = request.Metadata.SerializedEventMetadata
        }, cancellationToken).ConfigureAwait(false);

        // On success only the correlation id and result are assigned here; ResponseKey and
        // ResponseMessage are not set.
        return new WebhookEventBasedRtpCommandResponse
        {
            CorrelationId = correlationId,
            Result = WebhookEventBasedRtpCommandResponse.ResultType.Success
        };
    }

    /// <summary>
    /// Accepts only text that, after trimming, starts with an opening brace, ends with a closing
    /// brace and parses with Json.NET. For example, [1,2] is rejected by the brace check even
    /// though it is valid JSON, and { "a": } passes the brace check but fails to parse.
    /// </summary>
    private static bool IsValidJson(string strInput)
    {
        if (string.IsNullOrWhiteSpace(strInput))
        {
            return false;
        }

        // Trimming first lets surrounding whitespace or newlines pass the brace check.
        strInput = strInput.Trim();
        if (!strInput.StartsWith("{", StringComparison.Ordinal) || !strInput.EndsWith("}", StringComparison.Ordinal))
        {
            return false;
        }

        // Any parse exception is turned into false, so malformed metadata yields a Failed response
        // instead of an exception out of Handle.
        try
        {
            _ = JToken.Parse(strInput);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
