/*
 * Offers two Box existence checks. One works by file path with a username and group name; the
 * other works by file id and user id. Both return BoxFileValidationResult.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    internal interface IBoxValidator
    {
        Task<BoxFileValidationResult> TestIfFileExistsByPath(string filePath, string username, string groupName, CancellationToken cancellationToken = default);
        Task<BoxFileValidationResult> TestIfFileExistsByIds(string fileId, string userId, CancellationToken cancellationToken = default);
    }
}
