/*
 * Returns the file-version entry for an object's path and hash, and creates one when none exists.
 * Before creating it, the object's identity is recorded: a new identity is added, or the one found
 * by identity hash and storage is updated. The file's write-through DTO is then read so that its
 * last scan-completed time can be passed into the new entry. Every service is resolved from the
 * caller's scope, so the caller owns their lifetime.
 */
namespace jalridex.mdss.discovery.service;

using Microsoft.Extensions.DependencyInjection;
using jalridex.mdss.core.infrastructure;

internal static class CreateFileVersionEntry
{
    public static async Task<FileDto> CreateIfNonExistentVersionEntry(DiscoveryData discoveryData, ObjectDiscoveryFinishedEvent objectDiscoveryFinishedEvent, ObjectInformation objectInformation,
        IServiceScope scope,
        CancellationToken cancellationToken)
    {
        var objectEntryService = scope.ServiceProvider.GetRequiredService<IObjectEntryService>();
        var fileVersionToReprocess = await objectEntryService.GetObjectEntry(objectInformation.Path, objectInformation.Hash, cancellationToken);

        if (fileVersionToReprocess == null)
        {
            var scan = discoveryData.Scan;
            // Re-post-discovery scans are handled as rescans and every other scan type as a first
            // scan; this value steers both the identity lookup and a newly added identity.
            var processingType = scan.ScanType == ScanType.RePostDiscovery ? ProcessingType.Rescan : ProcessingType.Scan;
            
            var objectIdentityService = scope.ServiceProvider.GetRequiredService<IObjectIdentityService>();
            var objectIdentityHash = objectIdentityService.CreateObjectIdentityHash(objectInformation, scan.StorageId);
            
            var objectIndentity = await objectIdentityService.GetExistingObjectIdentity(objectInformation, objectIdentityHash, scan.StorageId, processingType, cancellationToken);
            
            (bool success, string objectIdentityId, string objectIdentityHash) objectIdentityResult;
            
            if (objectIndentity == null)
            {
                objectIdentityResult = await objectIdentityService.AddObjectIdentity(objectInformation, scan, processingType, cancellationToken);
            }
            else
            {
                // The update path takes the folder's discovery time instead of the processing
                // type.
                objectIdentityResult = await objectIdentityService.UpdateObjectIdentity(
                    objectIndentity, scan, objectDiscoveryFinishedEvent.FolderDiscoveredTime, cancellationToken);
            
            }

            var fileDtoProvider = scope.ServiceProvider.GetRequiredService<IWriteThroughCachedProvider<FileDto>>();
            // The lookup uses objectInformation.Id; if no DTO is found, the new entry gets a null
            // scan-completed time.
            var fileDto = await fileDtoProvider.GetById(objectInformation.Id, cancellationToken);
            
            return await objectEntryService.CreateFileVersionEntry(discoveryData.Scan, discoveryData.Storage, discoveryData.ScanWorkflowSnapshotDto, objectInformation,
                objectIdentityResult.objectIdentityId, objectIdentityResult.objectIdentityHash, fileDto?.FileProcessingDetails.ScanCompletedTime, cancellationToken);
        }

        // An existing entry is returned as is, with no identity work done.
        return fileVersionToReprocess;
    }
}
