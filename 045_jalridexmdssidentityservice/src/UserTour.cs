using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Represents a user tour entity.
/// </summary>
/// <remarks>
/// This class is marked as internal and sealed to prevent inheritance and restrict access.
/// It is used to store information about user tours.
/// </remarks>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
internal sealed class UserTour : IAuditable, IMultiTenant
{
    public required string Id { get; init; }
    public required string UserId { get; init; }
    /// <summary>
    /// A required enum, so a finished tour always records which tour it was.
    /// </summary>
    public required UserTourType TourType { get; init; }
    /// <summary>
    /// The time the user completed the tour.
    /// </summary>
    public required DateTime FinalizedDate { get; init; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUpdated { get; set; }
    public string? TenantId { get; init; }
    public User? User { get; init; }
}
