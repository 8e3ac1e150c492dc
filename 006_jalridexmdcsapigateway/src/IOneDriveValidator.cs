/*
 * Tests OneDrive file existence in three ways: by path under a user principal name, by drive id
 * and file id, or by path under a group name. The path, user and group parameters default to null,
 * and every method returns OneDriveFileValidationResult.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;
using jalridex.mdcs.microsoft;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    internal interface IOneDriveValidator
    {
        Task<OneDriveFileValidationResult> TestIfFileExistsByUsers(string filePath = null, string userPrincipalName = null, CancellationToken cancellationToken = default);
        Task<OneDriveFileValidationResult> TestIfFileExistsByIds(string driveId, string fileId, CancellationToken cancellationToken = default);
        Task<OneDriveFileValidationResult> TestIfFileExistsByGroups(string filePath = null, string groupName = null, CancellationToken cancellationToken = default);
    }
}
