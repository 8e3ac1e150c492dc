using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using Serilog;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Service for handling object identity operations
/// </summary>
/// <param name="objectIdentityProvider">An object identity provider</param>
/// <param name="objectIdentityActionRepository">An object identity action repository</param>
public sealed class ObjectIdentityService(
  IObjectIdentityRepository objectIdentityProvider,
  IObjectIdentityActionRepository objectIdentityActionRepository)
  : IObjectIdentityService
{
  /// <summary>
  /// Null dependencies are rejected while the object is built, so the methods never need to check
  /// the repositories.
  /// </summary>
  private readonly IObjectIdentityRepository _objectIdentityRepository =
    objectIdentityProvider ?? throw new ArgumentNullException(nameof(objectIdentityProvider));

  private readonly IObjectIdentityActionRepository _objectIdentityActionRepository =
    objectIdentityActionRepository
    ?? throw new ArgumentNullException(nameof(objectIdentityActionRepository));

  #region Actions

  /// <summary>
  /// Adds a scan action on an object identity based on scanning data
  /// </summary>
  /// <param name="scanningData">The scanning data</param>
  /// <param name="cancellationToken"></param>
  /// <returns>Task that completes when the scan action is added</returns>
  public async Task AddScanActionOnObjectIdentity(
    ScanningData scanningData,
    CancellationToken cancellationToken = default
  )
  {
    cancellationToken.ThrowIfCancellationRequested();

    var fileFromDb = scanningData.File;

    // The identity hash is built from four parts in a fixed order: storage id, last-modified time
    // in Unix milliseconds, content hash, and location. GetObjectIdentity has to build it the same
    // way or lookups will miss.
    var objectIdentityId = ObjectIdentityHashingHelper.CreateHash(
    [
      scanningData.Storage.Id,
      new DateTimeOffset(fileFromDb.LastModified.Ticks, TimeSpan.Zero).ToUnixTimeMilliseconds().ToString(),
      fileFromDb.Hash,
      GetFileReferenceLocation(fileFromDb)
    ]);
    // This lookup narrows by the scan's processing type, but GetObjectIdentity does not.
    var objectIdentity = await _objectIdentityRepository.GetByObjectIdentityHash(
      objectIdentityId,
      scanningData.Scan.GetProcessingType(),
      cancellationToken
    );

    // A missing identity is logged and skipped rather than thrown, so a scan can complete without
    // recording an action.
    if (objectIdentity == null)
    {
      var templateLog = fileFromDb.GetLogInfo();
      Log.Error(
        "File identity not found for {ObjectTemplate}",
        templateLog.Template,
        templateLog.DataObjects
      );
    }
    else
    {
      var objectIdentityAction = new ObjectIdentityAction
      {
        Id = Guid.CreateVersion7().ToString(),
        Date = fileFromDb.FileProcessingDetails.ScanCompletedTime,
        Path = objectIdentity.Path,
        TenantId = fileFromDb.TenantId,
        ObjectIdentityId = objectIdentity.Id,
        ObjectIdentityHash = objectIdentity.ObjectIdentityHash,
        ActionCategory = ObjectAction.Scanned
      };

      await _objectIdentityActionRepository.Add(objectIdentityAction, cancellationToken);
    }
  }

  private static string GetFileReferenceLocation(FileDto objectFromDb)
  {
    // The flag decides whether the file's name or its path goes into the hash, and changing it
    // changes every computed identity. Identities stored under the other setting will then no
    // longer match.
    return EnvironmentVariable.ExperimentalMetadataHashLookupScanning
      ? objectFromDb.Name
      : objectFromDb.Path;
  }

  /// <summary>
  /// Gets an object identity from the database based on file hash and storage ID
  /// </summary>
  /// <param name="scanningData">The scanning data containing the file and storage information</param>
  /// <param name="cancellationToken"></param>
  /// <returns>The object identity if found, null otherwise</returns>
  public async Task<ObjectIdentity?> GetObjectIdentity(
    ScanningData scanningData,
    CancellationToken cancellationToken = default
  )
  {
    cancellationToken.ThrowIfCancellationRequested();

    var fileFromDb = scanningData.File;

    var objectIdentityId = ObjectIdentityHashingHelper.CreateHash(
    [
      scanningData.Storage.Id,
      new DateTimeOffset(fileFromDb.LastModified.Ticks, TimeSpan.Zero).ToUnixTimeMilliseconds().ToString(),
      fileFromDb.Hash,
      GetFileReferenceLocation(fileFromDb)
    ]);

    // Unlike AddScanActionOnObjectIdentity, no processing type is passed here.
    return await _objectIdentityRepository.GetByObjectIdentityHash(
      objectIdentityId,
      cancellationToken
    );
  }
  #endregion
}
