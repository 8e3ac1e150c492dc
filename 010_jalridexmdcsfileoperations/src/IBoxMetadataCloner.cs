/*
 * Declares copying Box metadata from a source file to a destination file, each reached through its
 * own user client.
 */
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.box;

namespace jalridex.mdcs.@file.operations
{
    public interface IBoxMetadataCloner
    {
        Task CopyBoxMetadata(IBoxClient sourceUserClient, IBoxClient destinationUserClient, string sourceFileId, string destinationFileId, CancellationToken cancellationToken = default);     
    }
}
