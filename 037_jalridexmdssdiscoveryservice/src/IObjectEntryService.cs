/*
 * Creates, finds and updates the stored records for discovered files and their versions. Create
 * calls take the scan, the storage, the workflow snapshot and the object's identity. Lookups match
 * by path and hash, optionally within a scan, or by identity id and scan id. Other calls clear or
 * set a file's failed state and reset its processing. Every lookup and create returns a nullable
 * DTO, so callers must handle null.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using Serilog;
using Serilog.Context;

namespace jalridex.mdss.discovery.service;

internal interface IObjectEntryService
{
    /// <summary>
    /// The result is nullable, so callers must handle a null instead of a created FileDto.
    /// </summary>
    internal Task<FileDto?> CreateFileEntry(
        ScanDto scan,
        NewStorage storage,
        ScanWorkflowSnapshotDto scanWorkflowSnapshotDto,
        ObjectInformation objectInformation,
        string objectIdentityId,
        string objectIdentityHash,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// fileScanCompletedTime defaults to null when no completion time is known for the file.
    /// </summary>
    internal Task<FileVersionDto?> CreateFileVersionEntry(
        ScanDto scan,
        NewStorage storage,
        ScanWorkflowSnapshotDto scanWorkflowSnapshotDto,
        ObjectInformation objectInformation,
        string objectIdentityId,
        string objectIdentityHash,
        DateTime? fileScanCompletedTime = null,
        CancellationToken cancellationToken = default);

    internal Task<FileDto?> GetObjectEntry(string filePath, string hash, CancellationToken cancellationToken = default);

    internal Task<FileDto?> GetObjectEntryInScanId(string scanId, string filePath, string hash, CancellationToken cancellationToken = default);

    internal Task<FileDto?> GetFileByObjectIdentityIdAndScanId(string objectIdentityId, string scanId, CancellationToken cancellationToken = default);

    internal Task ClearObjectFailedProperties(FileDto objectFile, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the exception as input along with the file, so the failure recorded is tied to that
    /// exception.
    /// </summary>
    internal Task SetObjectEntryAsFailed(FileDto objectFile, Exception exception, CancellationToken cancellationToken = default);

    internal Task<FileDto?> CreateFileSkippedEntry(ScanDto scan, NewStorage storage, ScanWorkflowSnapshotDto scanWorkflowSnapshotDto, ObjectInformation objectInformation, ObjectIdentityDto objectIdentity, CoreScanResult coreScanResult, CancellationToken cancellationToken = default);

    /// <summary>
    /// Reports its outcome as a bool that callers can check, instead of throwing.
    /// </summary>
    internal Task<bool> ResetObjectProcessing(FileDto fileDto, ScanWorkflowSnapshotDto scanWorkflowSnapshotDto, CancellationToken cancellationToken = default);
}
