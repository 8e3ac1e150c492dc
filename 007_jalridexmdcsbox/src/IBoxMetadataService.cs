/*
 * Contract for copying metadata from one Box object to another, with each side using its own
 * client.
 */
namespace jalridex.mdcs.box;

public interface IBoxMetadataService
{
    Task CopyMetadata(
        IBoxClient sourceUserClient,
        IBoxClient destinationUserClient,
        string sourceObjectId,
        string destinationObjectId,
        CancellationToken cancellationToken = default);
}
