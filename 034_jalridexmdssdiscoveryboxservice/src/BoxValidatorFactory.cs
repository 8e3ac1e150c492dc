/*
 * Builds a validator bound to one Box storage source that decides which users discovery covers.
 * The rules apply in a fixed order: a user id or name first, then a group name, and otherwise
 * every enterprise user passing IsUserActiveAndHasFiles.
 */
using Box.V2.Models;
using jalridex.mdcs.box;

namespace jalridex.mdss.discovery.box.service;

/// <summary>
/// Picks the users of a storage from its source: one user (by id or name), the members of a
/// group, or every active enterprise user that has files.
/// </summary>
internal sealed class BoxValidatorFactory : IBoxValidatorFactory
{
    private readonly IBoxRequestsFactory _boxRequestsFactory;

    public BoxValidatorFactory(IBoxRequestsFactory boxRequestsFactory)
    {
        _boxRequestsFactory = boxRequestsFactory ?? throw new ArgumentNullException(nameof(boxRequestsFactory));
    }

    /// <summary>
    /// A null source becomes an empty BoxSourceMessage, whose blank fields fall through to the
    /// all-users branch.
    /// </summary>
    public IBoxValidator CreateBoxValidator(BoxStorageMessage storageMessage) =>
        new BoxValidator(_boxRequestsFactory, storageMessage.BoxStorageSource ?? new BoxSourceMessage());

    private sealed class BoxValidator(IBoxRequestsFactory boxRequestsFactory, BoxSourceMessage source) : IBoxValidator
    {
        public async Task<IEnumerable<BoxUser>> GetUsers(IBoxClient adminClient, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Either a user id or a user name is enough to pick this branch, and both are passed
            // to the filter. A group name is then ignored.
            if (!string.IsNullOrWhiteSpace(source.UserId) || !string.IsNullOrWhiteSpace(source.UserName))
            {
                return await boxRequestsFactory.CreateBoxUsersRequests()
                    .GetFilteredBoxUsersByUserNameAndId(adminClient, source.UserName, source.UserId, cancellationToken).ConfigureAwait(false);
            }

            if (!string.IsNullOrWhiteSpace(source.GroupName))
            {
                return await boxRequestsFactory.CreateBoxGroupsRequests()
                    .GetGroupMembers(adminClient, source.GroupName, cancellationToken: cancellationToken).ConfigureAwait(false) ?? [];
            }

            var users = await boxRequestsFactory.CreateBoxUsersRequests().RetrieveBoxUsers(adminClient, 100u, true, cancellationToken).ConfigureAwait(false);
            // The filter is lazy and is evaluated each time the result is enumerated.
            return users.Where(u => u.IsUserActiveAndHasFiles());
        }
    }
}
