/*
 * Manages object identities and their action history during remediation. Identities are found or
 * created by hashing four parts: the storage id, the last-modified time in Unix milliseconds, the
 * storage hash and a location taken from the path. Lookup falls back to a two-part hash of the
 * storage id and location. Other methods update or delete identities and move a scan's file record
 * to a new identity once core results exist. They also record remediation actions, copy old
 * actions, or link a source identity to a newly created one. File records are read through a
 * write-through cache, and each successful file update invalidates that record's cache entry.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using File = jalridex.mdss.database.common.File;

namespace jalridex.mdss.remediations.service;

internal sealed class ObjectIdentityHelper(IObjectIdentityRepository objectIdentityRepository,
    IObjectIdentityActionRepository objectIdentityActionRepository,
    IFileRepository fileRepository,
    ICoreScanResultRepository coreScanResultRepository,
    IWriteThroughCachedProvider<FileDto> fileCachedProvider) : IObjectIdentityHelper
{
    /// <summary>
    /// Each repository is null-checked here, so a missing dependency fails at construction; the
    /// file cache provider is captured straight from the primary constructor instead.
    /// </summary>
    private readonly IObjectIdentityRepository _objectIdentityRepository = objectIdentityRepository ??
                                                                           throw new ArgumentNullException(
                                                                               nameof(objectIdentityRepository));

    private readonly IObjectIdentityActionRepository _objectIdentityActionRepository =
        objectIdentityActionRepository ?? throw new ArgumentNullException(nameof(objectIdentityActionRepository));

    private readonly IFileRepository _fileRepository =
        fileRepository ?? throw new ArgumentNullException(nameof(fileRepository));

    private readonly ICoreScanResultRepository _coreScanResultRepository =
        coreScanResultRepository ?? throw new ArgumentNullException(nameof(coreScanResultRepository));

    /// <summary>
    /// When the experimental metadata-hash flag is on, only the file name is used as the location,
    /// so "a/b/report.pdf" becomes "report.pdf" and a move that keeps the name keeps the same
    /// location; otherwise the full path is used.
    /// </summary>
    private static string GetFileReferenceLocation(ObjectIdentityQueryData objectIdentityQueryData)
    {
        return EnvironmentVariable.ExperimentalMetadataHashLookupScanning ?
            Path.GetFileName(objectIdentityQueryData.ObjectPath) :
            objectIdentityQueryData.ObjectPath;
    }

    /// <summary>
    /// Same rule as the overload above, applied to creation data; both must agree, or identities
    /// created here would not be found by Get.
    /// </summary>
    private static string GetFileReferenceLocation(CreateAndLinkObjectIdentityData createAndLinkObjectIdentityData)
    {
        return EnvironmentVariable.ExperimentalMetadataHashLookupScanning ?
            Path.GetFileName(createAndLinkObjectIdentityData.Path) :
            createAndLinkObjectIdentityData.Path;
    }

    /// <summary>
    /// Looks up an identity by the four-part hash first, then by the two-part hash; the result of
    /// the last lookup that ran is converted and returned, so it may come from either form.
    /// </summary>
    public async Task<ObjectIdentityDto?> Get(ObjectIdentityQueryData originalObjectQueryData,
        CancellationToken cancellationToken = default)
    {
        // The order of these parts must match the four-part hash in CreateLinkedObjectIdentity.
        // The DateTimeOffset cast treats a non-UTC Kind as local time; a UTC value one second past
        // the Unix epoch becomes "1000".
        List<string> input =
        [
            originalObjectQueryData.StorageId,
            ((DateTimeOffset)originalObjectQueryData.LastModifiedTime).ToUnixTimeMilliseconds().ToString(),
            originalObjectQueryData.StorageObjectHash,
            GetFileReferenceLocation(originalObjectQueryData)
        ];

        string hash = ObjectIdentityHashingHelper.CreateHash(input);
        // ProcessingType is cast between two enums of the same name, so their numeric values must
        // line up; the repository match is narrowed by it.
        ObjectIdentity? objectIdentity =
            await _objectIdentityRepository.GetByObjectIdentityHash(hash, (jalridex.mdss.core.infrastructure.ProcessingType)originalObjectQueryData.ProcessingType, cancellationToken);

        if (objectIdentity is null)
        {
            // If we can't find a match, we can try without hash.
            hash = ObjectIdentityHashingHelper.CreateHash([originalObjectQueryData.StorageId, GetFileReferenceLocation(originalObjectQueryData)]);
            objectIdentity = await _objectIdentityRepository.GetByObjectIdentityHash(hash,
                (jalridex.mdss.core.infrastructure.ProcessingType)originalObjectQueryData.ProcessingType, cancellationToken);
        }

        return objectIdentity.ToObjectIdentity();
    }

    /// <summary>
    /// Sets time, identity hash and path in one repository update and returns its bool. The storage
    /// hash changes only when ObjectVersion is given; otherwise the expression writes back the
    /// column's current value.
    /// </summary>
    public async Task<bool> Update(string objectIdentityId, UpdateObjectIdentity newObjectIdentity,
        CancellationToken cancellationToken = default)
        => await _objectIdentityRepository.Update(objectIdentityId,
            existing => existing
                .SetProperty(o => o.LastModifiedTime, newObjectIdentity.LastModifiedTime)
                .SetProperty(o => o.ObjectIdentityHash, newObjectIdentity.ObjectIdentityHash)
                .SetProperty(o => o.StorageObjectHash, o => newObjectIdentity.ObjectVersion ?? o.StorageObjectHash)
                .SetProperty(o => o.Path, newObjectIdentity.Path), cancellationToken);

    /// <summary>
    /// Actions are deleted only if the identity delete succeeded; the result reflects the identity
    /// delete, as its actions may already be gone (by cascade) or never have existed.
    /// </summary>
    public async Task<bool> Delete(string objectIdentityId, CancellationToken cancellationToken = default)
    {
        bool result =
            await _objectIdentityRepository.DeleteByIds([objectIdentityId], cancellationToken);

        if (result)
        {
            await _objectIdentityActionRepository.DeleteByObjectIdentityId(objectIdentityId,
                cancellationToken);
        }

        return result;
    }

    /// <summary>
    /// Moves the latest file record of a scan from the old identity to the new one, after the old
    /// identity's core scan results exist. Returns the reloaded record, or null when no file exists
    /// or the reload fails.
    /// </summary>
    public async Task<FileDto?> UpdateFileAndResults(string objectIdentityId, string objectIdentityHash,
        string oldObjectIdentityId, string path, string hash, string scanId,
        CancellationToken cancellationToken = default)
    {
        File? originalFile =
            await _fileRepository.GetLastFileByObjectIdentityIdAndScanId(oldObjectIdentityId, scanId, cancellationToken);

        if (originalFile == null)
        {
            return null;
        }

        //The remediation can occur before all scan results are available, so we must wait for all scans to complete before proceeding.
        bool coreResultsAvailable, otherScanAvailable;

        // Polls every 400 ms until a core result header exists for the old identity.
        // otherScanAvailable is always true, so only the header gates the loop. If the header
        // never appears, only cancellation ends the wait, by making Task.Delay throw.
        do
        {
            (coreResultsAvailable, otherScanAvailable) = (await _coreScanResultRepository.GetLastHeaderByObjectIdentityId(oldObjectIdentityId, cancellationToken) is not null, true);

            if (!coreResultsAvailable || !otherScanAvailable)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(400), cancellationToken);
            }
        } while (!coreResultsAvailable || !otherScanAvailable);

        // The cache entry is dropped only when the update reports success, so the read below
        // reloads the changed row.
        if (await _fileRepository.Update(originalFile.Id, f => f
                .SetProperty(x => x.Path, path)
                .SetProperty(x => x.ObjectIdentityId, objectIdentityId)
                .SetProperty(x => x.ObjectIdentityHash, objectIdentityHash)
                .SetProperty(x => x.Hash, hash), cancellationToken))
        {
            await fileCachedProvider.InvalidateEntry(originalFile.Id, cancellationToken);
        }

        FileDto newFileDto;

        // Read failures are logged and turned into a null result rather than thrown, so callers
        // must handle null.
        try
        {
            newFileDto = await fileCachedProvider.GetById(originalFile.Id, cancellationToken);
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex,
                $"Failed to retrieve the file object with the following values: objectIdentityId {objectIdentityId}, scanId {scanId}");
            newFileDto = null;
        }

        return newFileDto;
    }

    /// <summary>
    /// Appends one Remediate action for the identity, stamped with the remediation's date and path,
    /// and returns the repository's bool. When no hash is given, SourceHash reads it from the
    /// stored identity.
    /// </summary>
    public async Task<bool> UpdateActions(string objectId, string objectIdentityHash,
        RemediationDetails remediationDetails,
        CancellationToken cancellationToken = default)
    {
        return await _objectIdentityActionRepository.AddRange(
            new ObjectIdentityAction
            {
                Id = Guid.CreateVersion7().ToString(),
                Date = remediationDetails.Date,
                ObjectIdentityId = objectId,
                ObjectIdentityHash = await SourceHash(objectId, objectIdentityHash, cancellationToken),
                Path = remediationDetails.Path,
                ActionCategory = ObjectAction.Remediate,
                Remediation = (jalridex.mdss.core.infrastructure.IdentityActionRemediationType)remediationDetails.Remediation
            }, cancellationToken);
    }

    /// <summary>
    /// Copies each action of the old identity onto the new one. Each copy keeps its category and
    /// remediation type but takes the current remediation's date and path, the given hash and a
    /// fresh time-ordered v7 id. Add results are not checked, and nothing is written when the old
    /// identity has no actions.
    /// </summary>
    public async Task AddOldActions(string objectId, string oldObjectId, string objectIdentityHash,
        RemediationDetails remediationDetails,
        CancellationToken cancellationToken = default)
    {
        IEnumerable<ObjectIdentityAction>
            oldActions = await _objectIdentityActionRepository.GetAllByObjectIdentityId(oldObjectId,
                cancellationToken);

        foreach (ObjectIdentityAction action in oldActions)
        {
            await _objectIdentityActionRepository.Add(new ObjectIdentityAction
            {
                Id = Guid.CreateVersion7().ToString(),
                Date = remediationDetails.Date,
                ObjectIdentityId = objectId,
                ObjectIdentityHash = objectIdentityHash,
                Path = remediationDetails.Path,
                ActionCategory = action.ActionCategory,
                Remediation = action.Remediation
            }, cancellationToken);
        }
    }

    /// <summary>
    /// The workers name the source identity by its id only; its hash is read from that identity.
    /// </summary>
    private async Task<string?> SourceHash(string objectIdentityId, string? objectIdentityHash, CancellationToken cancellationToken) =>
        objectIdentityHash ?? (await _objectIdentityRepository.GetById(objectIdentityId, cancellationToken))?.ObjectIdentityHash;

    /// <summary>
    /// Only relabels the Kind without converting the clock value, so a local 10:00 is stored as
    /// 10:00 UTC.
    /// </summary>
    private static DateTime EnsureUtcKind(DateTime dateTime) =>
        dateTime.Kind != DateTimeKind.Utc ? DateTime.SpecifyKind(dateTime, DateTimeKind.Utc) : dateTime;

    /// <returns>The created ObjectIdentityDto, or null if it could not be added</returns>
    public async Task<ObjectIdentityDto?> CreateLinkedObjectIdentity(string objectIdentityId,
        string objectIdentityHash, CreateAndLinkObjectIdentityData createAndLinkObjectIdentityData,
        CancellationToken cancellationToken = default)
    {
        // Checks for cancellation before any hashing or writes.
        cancellationToken.ThrowIfCancellationRequested();
        string hash;

        // Without a storage hash, the new identity gets the two-part hash that Get's fallback
        // lookup uses; with one, it gets the four-part hash of Get's first lookup.
        if (createAndLinkObjectIdentityData.StorageObjectHash == null)
        {
            hash = ObjectIdentityHashingHelper.CreateHash([
                createAndLinkObjectIdentityData.StorageId, GetFileReferenceLocation(createAndLinkObjectIdentityData),
            ]);
        }
        else
        {
            hash = ObjectIdentityHashingHelper.CreateHash([
                createAndLinkObjectIdentityData.StorageId,
                ((DateTimeOffset)createAndLinkObjectIdentityData.LastModifiedDate).ToUnixTimeMilliseconds().ToString(),
                createAndLinkObjectIdentityData.StorageObjectHash,
                GetFileReferenceLocation(createAndLinkObjectIdentityData)
            ]);
        }

        // Time-ordered v7 id for the new identity, also stored on the action below as the link
        // target.
        string linkedObjectIdentityId = Guid.CreateVersion7().ToString();
        ObjectIdentity linkedObjectIdentity = new()
        {
            Id = linkedObjectIdentityId,
            StorageObjectHash = createAndLinkObjectIdentityData.StorageObjectHash ?? string.Empty,
            Path = GetFileReferenceLocation(createAndLinkObjectIdentityData),
            StorageId = createAndLinkObjectIdentityData.StorageId,
            ProcessingType = (jalridex.mdss.core.infrastructure.ProcessingType)createAndLinkObjectIdentityData.ProcessingType,
            //Ensuring all dates are stored with Kind = Utc.
            LastModifiedTime = EnsureUtcKind(createAndLinkObjectIdentityData.LastModifiedDate),
            Type = (jalridex.mdss.core.infrastructure.ObjectIdentityType)createAndLinkObjectIdentityData.ObjectIdentityType,
            ObjectIdentityHash = hash
        };

        // If the identity insert fails, no action is written and null is returned.
        if (!await _objectIdentityRepository.Add(linkedObjectIdentity, cancellationToken))
        {
            return null;
        }

        // The action belongs to the source identity and points at the new one through
        // LinkedObjectIdentityId and LinkedObjectIdentityHash; its result is not checked.
        await _objectIdentityActionRepository.Add(new ObjectIdentityAction
        {
            Id = Guid.CreateVersion7().ToString(),
            ObjectIdentityId = objectIdentityId,
            ObjectIdentityHash = await SourceHash(objectIdentityId, objectIdentityHash, cancellationToken),
            LinkedObjectIdentityId = linkedObjectIdentityId,
            LinkedObjectIdentityHash = hash,
            ActionCategory = ObjectAction.Remediate,
            Date = DateTime.UtcNow,
            Path = createAndLinkObjectIdentityData.Path,
            Remediation = (jalridex.mdss.core.infrastructure.IdentityActionRemediationType)createAndLinkObjectIdentityData.RemediationType
        }, cancellationToken);

        // Returns the identity as built in memory, not re-read from the repository.
        return linkedObjectIdentity.ToObjectIdentity();
    }
}
