using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.optel;
using jalridex.optel;

namespace jalridex.mdss.discovery.service;

internal sealed class ObjectIdentityService : IObjectIdentityService
{
    private readonly IObjectIdentityRepository _objectIdentityRepository;
    private readonly IObjectIdentityActionRepository _objectIdentityActionRepository;
    private readonly ITraceService _traceService;

    public ObjectIdentityService (IObjectIdentityRepository objectIdentityRepository,
        IObjectIdentityActionRepository objectIdentityActionRepository,
        ITraceService traceService)
    {
        _objectIdentityRepository = objectIdentityRepository;
        _objectIdentityActionRepository = objectIdentityActionRepository;
        _traceService = traceService;
    }

    /// <summary>
    /// Returns success, the new identity id and the identity hash. The tracing span stays open
    /// until the inner add completes.
    /// </summary>
    public async Task<(bool, string, string)> AddObjectIdentity(ObjectInformation objectInformation,
        ScanDto scan, ProcessingType processingType, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = _traceService.StartActiveSpan("AddObjectIdentity", System.Diagnostics.ActivityKind.Server, null, null);

        var hashedObjectIdentity = CreateObjectIdentityHash(objectInformation, scan.StorageId);

        return await AddObjectIdentity(hashedObjectIdentity, objectInformation, scan, processingType,
            cancellationToken);
    }

    public async Task<(bool, string, string)> UpdateObjectIdentity(ObjectIdentityDto existingObjectIdentity,
        ScanDto scan, DateTime? folderDiscoveredTime, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = _traceService.StartActiveSpan("UpdateObjectIdentity", System.Diagnostics.ActivityKind.Server, null, null);


        // Every non-real-time scan only logs a discovery action; its result is simply whether that
        // insert succeeded.
        if (scan.ScanType != ScanType.RealTime)
        {
            var requiresReprocessingRegularScan =
                await IdentityNeedsReprocessingForRegularScan(existingObjectIdentity, cancellationToken);
            return (requiresReprocessingRegularScan, existingObjectIdentity.Id, existingObjectIdentity.ObjectIdentityHash);
        }

        var requiresReprocessingRealTimeScan =
            await IdentityNeedsReprocessingForRealtimeScan(existingObjectIdentity, scan, folderDiscoveredTime,
                cancellationToken);

        return (requiresReprocessingRealTimeScan, existingObjectIdentity.Id, existingObjectIdentity.ObjectIdentityHash);
    }

    private async Task<(bool, string, string)> AddObjectIdentity(string hashObjectIdentity,
        ObjectInformation objectInformation, ScanDto scan,
        ProcessingType processingType, CancellationToken cancellationToken)
    {
        // Version 7 GUIDs are time-ordered, so ids sort roughly by creation time.
        var id = Guid.CreateVersion7();
        var objectIdentityId = id.ToString();
        var objectIdentity = new ObjectIdentity()
        {
            Id = objectIdentityId,
            ObjectIdentityHash = hashObjectIdentity,
            Path = EnvironmentVariable.ExperimentalMetadataHashLookupScanning ? objectInformation.Name : objectInformation.Path,
            StorageId = scan.StorageId,
            StorageObjectHash = objectInformation.Hash,
            TenantId = scan.TenantId,
            LastModifiedTime = objectInformation.LastModified.ToUniversalTime(), // Use this server timezone when getting file time from smb
            Type = jalridex.mdss.core.infrastructure.ObjectIdentityType.Default,
            ProcessingType = processingType
        };

        var objectIdentityAdded = await _objectIdentityRepository.Add(objectIdentity, cancellationToken);

        var action = new ObjectIdentityAction
        {
            Id = Guid.CreateVersion7().ToString(),
            ActionCategory = ObjectAction.None,
            Date = DateTime.UtcNow,
            ObjectIdentityId = objectIdentityId,
            ObjectIdentityHash = hashObjectIdentity,
            TenantId = scan.TenantId
        };

        // The None action marks the identity as discovered, which the CDR checks use to tell
        // discovery apart from remediation-only history.
        var objectIdentityActionAdded = await _objectIdentityActionRepository.Add(action, cancellationToken);

        // Success requires both rows; if one insert fails, the other is not rolled back here.
        return (objectIdentityAdded && objectIdentityActionAdded, objectIdentityId, hashObjectIdentity);
    }

    private static string GetFileReferenceLocation(ObjectInformation objectInformation)
    {
        // Exclude objectInformation.Path from the hash if metadata optimization is enabled
        return EnvironmentVariable.ExperimentalMetadataHashLookupScanning ? objectInformation.Name : objectInformation.Path;
    }

    public string CreateObjectIdentityHash(ObjectInformation objectInformation, string storageId)
    {
        // The input order is part of the hash, so reordering it would orphan every stored
        // identity. The time is in Unix milliseconds in UTC, so the same instant gives the same
        // string whatever the server timezone. For example, 1970-01-01T00:00:01Z gives "1000".
        var hashInputs = new[]
        {
            storageId,
            new DateTimeOffset(objectInformation.LastModified.ToUniversalTime()).ToUnixTimeMilliseconds().ToString(),
            objectInformation.Hash,
            GetFileReferenceLocation(objectInformation),
        };

        return ObjectIdentityHashingHelper.CreateHash(hashInputs);
    }

    public async Task<ObjectIdentityDto?> GetExistingObjectIdentity(ObjectInformation objectInformation,
        string hashedObjectIdentity, string storageId, ProcessingType processingType, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = _traceService.StartActiveSpan("GetExistingObjectIdentity", System.Diagnostics.ActivityKind.Server, null, null);

        var objectIdentity =
            await _objectIdentityRepository.GetByObjectIdentityHash(hashedObjectIdentity, processingType,
                cancellationToken);

        if (objectIdentity != null)
        {
            return objectIdentity.ToObjectIdentity();
        }

        // If we did not find it yet using path, lets try to find lookup hash associated with reference
        var hashFileReference =
            ObjectIdentityHashingHelper.CreateHash([storageId, GetFileReferenceLocation(objectInformation)]);
        objectIdentity =
            await _objectIdentityRepository.GetByObjectIdentityHash(hashFileReference, processingType,
                cancellationToken);

        // Reached when the full-hash lookup found nothing; the result is null when the fallback
        // finds nothing too.
        return objectIdentity.ToObjectIdentity();
    }

    /// <summary>
    /// Regular scans always reprocess a known identity; the returned value reflects only whether
    /// the action row was stored.
    /// </summary>
    private async Task<bool> IdentityNeedsReprocessingForRegularScan(ObjectIdentityDto existingObjectIdentity,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var action = new ObjectIdentityAction
        {
            Id = Guid.CreateVersion7().ToString(),
            ActionCategory = ObjectAction.None,
            Date = DateTime.UtcNow,
            ObjectIdentityId = existingObjectIdentity.Id,
            ObjectIdentityHash = existingObjectIdentity.ObjectIdentityHash,
            TenantId = existingObjectIdentity.TenantId
        };

        return await _objectIdentityActionRepository.Add(action, cancellationToken);
    }

    /// <summary>
    /// Returns true when the file must be processed again. Every branch except the final false logs
    /// a discovery action.
    /// </summary>
    private async Task<bool> IdentityNeedsReprocessingForRealtimeScan(ObjectIdentityDto existingObjectIdentity,
        ScanDto scan, DateTime? folderDiscoveredTime, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var action = new ObjectIdentityAction
        {
            Id = Guid.CreateVersion7().ToString(),
            ActionCategory = ObjectAction.None,
            Date = DateTime.UtcNow,
            ObjectIdentityId = existingObjectIdentity.Id,
            ObjectIdentityHash = existingObjectIdentity.ObjectIdentityHash,
            TenantId = existingObjectIdentity.TenantId
        };

        // Notification-only real-time handling never takes any of the remediation branches below:
        // every rediscovery is logged and reported as needing processing, as long as the action
        // row is stored.
        if (scan.ScanType == ScanType.RealTime &&
            scan.ScanConfigDto.RealTimeScanConfig.HandlingType == jalridex.mdss.core.infrastructure.RealTimeHandlingType.Notification)
        {
            return await _objectIdentityActionRepository.Add(action, cancellationToken);
        }
        
        // The order of these checks matters, because the first match decides: the two CDR "not yet
        // discovered" cases run before the remediation-history checks, which could otherwise claim
        // the identity.
        if (CdrSanitizedIdentityWasNotDiscovered(existingObjectIdentity))
        {
            return await _objectIdentityActionRepository.Add(action, cancellationToken);
        }
        
        // Note: This is to handle CDR Block flow, where original file is only discovered after linked (sanitized identity) is discovered.
        if (CdrOriginalIdentityWasNotDiscovered(existingObjectIdentity))
        {
            // The action is still logged, so the original counts as discovered next time, but
            // false is returned: in the CDR Block flow the original arrives after its sanitized
            // copy, and that copy already carries the result.
            await _objectIdentityActionRepository.Add(action, cancellationToken);
            return false;
        }

        // We need to validate that the last action for the identity is DELETE or MOVED
        // We also need to validate that the action of DELETE or MOVED happened before the object is discovered
        if (HasDeleteOrMovedRemediationApplied(existingObjectIdentity, folderDiscoveredTime))
        {
            return await _objectIdentityActionRepository.Add(action, cancellationToken);
        }

        // We need to validate that the last action for the identity is DELETE from CDR otherwise we need to reprocess against
        // because policy is reapplied to identity and its changed.
        if (await HasDeleteCdrRemediationApplied(existingObjectIdentity, cancellationToken))
        {
            return await _objectIdentityActionRepository.Add(action, cancellationToken);
        }

        return false;
    }

    private static bool CdrSanitizedIdentityWasNotDiscovered(ObjectIdentityDto existingObjectIdentity)
    {
        if (existingObjectIdentity.Type == jalridex.mdss.core.infrastructure.ObjectIdentityType.CDRBlock)
        {
            // Only CDR success file between disposition, that means it didn't get discovered yet.
            // This is needed for the remediation event flow, but the scan event will move along regardless of the order in which they are discovered.
            // This is needed in scenarios where remediation event is processed before the scan event.
            return existingObjectIdentity.ObjectIdentityActions.All(o => o.ActionCategory != ObjectAction.None);
        }

        return false;
    }

    private static bool CdrOriginalIdentityWasNotDiscovered(ObjectIdentityDto existingObjectIdentity)
    {
        if (existingObjectIdentity.Type == jalridex.mdss.core.infrastructure.ObjectIdentityType.Default)
        {
            // Only Original file Identity available between disposition, that means it didn't get discovered yet.
            // This is needed for the remediation event flow, but the scan event will move along regardless of the order in which they are discovered.
            // This is needed in scenarios where remediation event is processed before the scan event.
            return existingObjectIdentity.ObjectIdentityActions.All(o => o.ActionCategory != ObjectAction.None);
        }

        return false;
    }

    private static bool HasDeleteOrMovedRemediationApplied(ObjectIdentityDto existingObjectIdentity,
        DateTime? objectDiscoveryTime)
    {
        if (existingObjectIdentity.ObjectIdentityActions.Count == 0)
        {
            return false;
        }

        // The last element is treated as the latest action, which relies on the list order the
        // repository supplies.
        var lastAction = existingObjectIdentity.ObjectIdentityActions.LastOrDefault();

        if (lastAction?.Remediation is jalridex.mdss.core.infrastructure.IdentityActionRemediationType.Delete
            or jalridex.mdss.core.infrastructure.IdentityActionRemediationType.Move)
        {
            // A null discovery time makes this comparison false, so a Delete or Move with no
            // folder time never triggers reprocessing.
            return objectDiscoveryTime > lastAction.LastUpdated;
        }

        return false;
    }

    private async Task<bool> HasDeleteCdrRemediationApplied(ObjectIdentityDto existingObjectIdentity,
        CancellationToken cancellationToken)
    {
        try
        {
            if (existingObjectIdentity.ObjectIdentityActions.Count == 0)
            {
                return false;
            }

            // CDR Block will always have linked original identity. Only original file can have linked CDR sanitized.
            List<ObjectIdentityActionDto> actionsWithLinkedObject = existingObjectIdentity.ObjectIdentityActions
                .Where(e => e.LinkedObjectIdentityId is not null).ToList();

            // Fewer than two linked actions means there is no second one to inspect.
            // Skip(1).First() below relies on this guard to avoid throwing.
            if (actionsWithLinkedObject.Count < 2)
            {
                return false;
            }

            // Order is TrackStatus=1, Delete, Delete <- we want second Delete

            var identityToCheck = actionsWithLinkedObject.Skip(1).First();

            if (identityToCheck.Remediation == jalridex.mdss.core.infrastructure.IdentityActionRemediationType.CDRSanitized)
            {
                var linkedIdentityId = identityToCheck.LinkedObjectIdentityId;

                var linkedIdentity =
                    await _objectIdentityRepository.GetById(linkedIdentityId, cancellationToken);

                // The null-conditional yields a null count when no linked identity is found, and
                // the comparison with 0 is then false, so the method falls through to false.
                if (linkedIdentity?.ObjectIdentityActions.Count > 0)
                {
                    // This compares against the database.common enum, while the other checks here
                    // use core.infrastructure, because the repository returns that model directly.
                    return linkedIdentity.ObjectIdentityActions.LastOrDefault()?.Remediation ==
                           jalridex.mdss.core.infrastructure.IdentityActionRemediationType.Delete;
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure is logged and treated as "not deleted", so the caller reports no
            // reprocessing rather than failing the scan.
            Serilog.Log.Error(ex, "An exception occurred when checking for CDR linked identity for {ObjectName}",
                existingObjectIdentity.Path);

            return false;
        }

        return false;
    }
}
