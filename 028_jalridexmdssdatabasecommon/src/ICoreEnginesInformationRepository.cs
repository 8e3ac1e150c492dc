/*
 * Single-method contract that adds a CoreEnginesInformation unless it already exists, returning a
 * string.
 */
namespace jalridex.mdss.database.common;

public interface ICoreEnginesInformationRepository
{
    Task<string> AddIfNotExists(CoreEnginesInformation coreEnginesInformation, CancellationToken cancellationToken = default);
}
