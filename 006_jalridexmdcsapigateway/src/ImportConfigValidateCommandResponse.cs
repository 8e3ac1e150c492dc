/*
 * Validation outcome for an imported configuration. Result names the outcome, and
 * ImportExportSettings is nullable, so it may be absent.
 */
using jalridex.mdcs.import.data;

namespace jalridex.mdcs.api.gateway;

internal sealed class ImportConfigValidateCommandResponse
{
    internal enum ValidateResult
    {
        FailedToUpgrade,
        FailedToDeserialize,
        OutdatedVersion,
        FailedFileIsEmpty,
        Success
    }

    internal ValidateResult Result { get; init; }

    internal ImportExportSettings? ImportExportSettings { get; init; }
}
