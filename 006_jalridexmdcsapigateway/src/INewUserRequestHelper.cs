/*
 * Publishes a new-user event carrying identity fields, processing and activation flags, and the
 * processing user's id.
 */
using jalridex.mdcs.models;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    internal interface INewUserRequestHelper
    {
        Task PublishNewUserEvent(string userId, string userFullName, string userEmail, string userName, bool isUserRequestProcessed, bool isUserAccountActivated, string processedByUserId, CancellationToken cancellationToken);
    }
}
