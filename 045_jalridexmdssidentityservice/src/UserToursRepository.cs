/*
 * Reads and records a user's tour completions in UserTours, keyed by user and tour type.
 * GetUserTours lists one user's rows read-only. UpsertUserTour loads the matching tour row and the
 * user by key, then either rewrites the row's finalized date or inserts a new row, and saves
 * through SaveChanges.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
internal sealed class UserToursRepository : IUserToursRepository
{
    #region Dependency injection and constructor
    private IdentityDbContext _dbContext;
    private readonly ITenantProvider _tenantProvider;

    public UserToursRepository(IdentityDbContext dbContext, ITenantProvider tenantProvider)
    {
        _dbContext = dbContext;
        _tenantProvider = tenantProvider;
    }

    #endregion Dependency injection and constructor

    /// <inheritdoc />
    public async Task<IEnumerable<UserTour>> GetUserTours(string userId, CancellationToken cancellationToken = default)
    {
        var userTours = await _dbContext.UserTours
            .Where(t => t.UserId == userId)
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        return userTours;
    }

    /// <inheritdoc />
    public async Task<bool> UpsertUserTour(string userId, UserTourType userTourType, CancellationToken cancellationToken = default)
    {
        // Tracked query that takes the first row for this user and tour type, or null when none
        // exists.
        var userTour = await _dbContext.UserTours
             .Where(ut => ut.UserId == userId && ut.TourType == userTourType)
             .FirstOrDefaultAsync(cancellationToken);

        var user = await _dbContext.Users
            .FindAsync(new object[] { userId }, cancellationToken);

        // A missing user writes nothing; a single-tenant user's tour row has no tenant id, as the user has none.
        if (user is null)
        {
            return false;
        }

        if (userTour is not null)
        {
            // Keeps the row's Id, CreatedAt and TenantId and only moves FinalizedDate to the
            // current UTC time.
            _dbContext.Update(new UserTour
            {
                Id = userTour.Id, UserId = userId, TourType = userTourType, FinalizedDate = DateTime.UtcNow,
                CreatedAt = userTour.CreatedAt, TenantId = userTour.TenantId
            });
        }
        else
        {
            // A new row gets a time-ordered version 7 GUID as its Id and inherits the user's
            // tenant.
            var inserted = new UserTour
            {
                Id = Guid.CreateVersion7().ToString(),
                UserId = userId,
                TourType = userTourType,
                FinalizedDate = DateTime.UtcNow,
                TenantId = user.TenantId
            };
            _dbContext.UserTours.Add(inserted);
        }

        var rowsAffected = await _dbContext.SaveChangesAsync(cancellationToken);
        // True when SaveChanges wrote at least one row.
        return rowsAffected > 0;
    }
}
