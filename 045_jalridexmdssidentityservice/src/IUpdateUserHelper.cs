/*
 * Declares two user update steps: removing a user's API keys and setting a new password.
 */
namespace jalridex.mdss.identity.service;

internal interface IUpdateUserHelper
{
    Task<bool> RemoveUserApiKeys(string userId, CancellationToken cancellationToken);

    Task<UpdateUserPipelineResponse> UpdateUserPassword(User user, string newPassword, CancellationToken cancellationToken);
}
