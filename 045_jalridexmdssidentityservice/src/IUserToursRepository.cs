/*
 * Declares reading a user's tours and upserting one tour by type, with success reported as a bool.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

internal interface IUserToursRepository
{
    Task<IEnumerable<UserTour>> GetUserTours(string userId, CancellationToken cancellationToken = default);
    Task<bool> UpsertUserTour(string userId, UserTourType userTourType, CancellationToken cancellationToken = default);
}
