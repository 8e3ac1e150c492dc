using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// Request for deleting empty folders.
/// </summary>
public sealed class SendDeleteEmptyFoldersRequest : IRequest<SendDeleteEmptyFoldersResponse>
{
    /// <summary>
    /// The scan to delete the empty folders for.
    /// </summary>
    public required ScanDto Scan { get; set; }

    /// <summary>
    /// The storage to delete the empty folders for.
    /// </summary>
    public required NewStorage Storage { get; set; }

    /// <summary>
    /// Flag to determine if objects that are missing from the storage should be removed from the database.
    /// </summary>
    public required bool ShouldDeleteEntries { get; set; }
}
