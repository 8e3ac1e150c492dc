/*
 * Publishes a new-user event built from identity fields, flags for processing and activation, and
 * the id of the processing user.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.identity.service;

internal interface INewUserRequestHelper
{
    Task PublishNewUserEvent(string userId, string userFullName, string userEmail, string userName, bool isUserRequestProcessed,
        bool isUserAccountActivated, string processedByUserId, CancellationToken cancellationToken);
}
