/*
 * Asynchronously tests whether an SMB file path exists and returns SmbFileValidationResult.
 */
using jalridex.mdcs.smb.client;
using jalridex.mdcs.common;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    internal interface ISmbValidator
    {
        Task<SmbFileValidationResult> TestIfFileExistsByPath(string filePath, CancellationToken cancellationToken = default);
    }
}
