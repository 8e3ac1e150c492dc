namespace jalridex.mdss.database.common;

public interface IOcmInformationRepository
{
    /// <summary>The row with the highest Id, untracked; null when there is none.</summary>
    Task<OcmInformation?> GetFirst(CancellationToken cancellationToken = default);
    Task<bool> Update(OcmInformation ocmInformation, CancellationToken cancellationToken = default);
}
