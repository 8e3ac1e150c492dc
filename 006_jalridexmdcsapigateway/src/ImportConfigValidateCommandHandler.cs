/*
 * Validates an uploaded configuration JSON before import and turns each outcome into a result code
 * instead of an exception. The text is checked for blankness, then for an outdated version, then
 * upgraded to the current format by the injected upgrader, and only then deserialized, so the
 * parser always sees upgraded JSON. Upgrade errors and JSON serialization errors are logged and
 * mapped to their own codes; any other exception propagates to the caller.
 */
using MediatR;
using Newtonsoft.Json;
using jalridex.mdcs.import.data;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;
using ImportExportSettings = jalridex.mdcs.import.data.ImportExportSettings;

namespace jalridex.mdcs.api.gateway
{
    internal class ImportConfigValidateCommandHandler : IRequestHandler<ImportConfigValidateCommandRequest, ImportConfigValidateCommandResponse>
    {
        private readonly IImportConfigUpgrader _importConfigUpgrader;

        public ImportConfigValidateCommandHandler(IImportConfigUpgrader importConfigUpgrader)
        {
            _importConfigUpgrader = importConfigUpgrader ?? throw new ArgumentNullException(nameof(importConfigUpgrader));
        }

        /// <summary>
        /// Returns an already completed Task because all the work is synchronous; every result
        /// other than Success carries null settings.
        /// </summary>
        public Task<ImportConfigValidateCommandResponse> Handle(ImportConfigValidateCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Whitespace-only input such as "  " counts as empty and yields FailedFileIsEmpty
            // without calling the upgrader.
            if (string.IsNullOrWhiteSpace(request.JsonConfiguration))
            {
                return Task.FromResult(new ImportConfigValidateCommandResponse
                {
                    ImportExportSettings = null,
                    Result = ImportConfigValidateCommandResponse.ValidateResult.FailedFileIsEmpty
                });
            }

            try
            {
                // The version is checked before upgrading, so a config the upgrader reports as too
                // old is rejected with OutdatedVersion rather than being upgraded.
                if (_importConfigUpgrader.IsVersionOutdated(request.JsonConfiguration))
                {
                    return Task.FromResult(new ImportConfigValidateCommandResponse
                    {
                        ImportExportSettings = null,
                        Result = ImportConfigValidateCommandResponse.ValidateResult.OutdatedVersion
                    });
                }

                string upgradedJsonConfiguration = _importConfigUpgrader.UpgradeImportConfig(request.JsonConfiguration);
                ImportExportSettings importExportSettings = common.JsonParser<ImportExportSettings>.Deserialize(upgradedJsonConfiguration);

                // Make sure that the request cannot be null so no null reference exception is raised
                // when the values in the request are accessed later.
                if (importExportSettings == null)
                {
                    return Task.FromResult(new ImportConfigValidateCommandResponse
                    {
                        Result = ImportConfigValidateCommandResponse.ValidateResult.FailedToDeserialize,
                        ImportExportSettings = null
                    });
                }

                return Task.FromResult(new ImportConfigValidateCommandResponse
                {
                    ImportExportSettings = importExportSettings,
                    Result = ImportConfigValidateCommandResponse.ValidateResult.Success
                });
            }
            catch (ImportConfigUpgradeException e)
            {
                // ImportConfigUpgradeException from either upgrader call above, both inside the
                // try, maps to FailedToUpgrade.
                Log.Error(e, "Failed to upgrade import configuration");
                return Task.FromResult(new ImportConfigValidateCommandResponse
                {
                    Result = ImportConfigValidateCommandResponse.ValidateResult.FailedToUpgrade,
                    ImportExportSettings = null
                });
            }
            catch (JsonSerializationException e)
            {
                // Only JsonSerializationException maps to FailedToDeserialize here, as does a null
                // parse result above; other exception types raised by the parser are not caught by
                // this handler.
                Log.Error(e, "Failed to deserialize configuration file");
                // There was a validation error so let the caller know and return. Return null just out of precaution.
                return Task.FromResult(new ImportConfigValidateCommandResponse
                {
                    Result = ImportConfigValidateCommandResponse.ValidateResult.FailedToDeserialize,
                    ImportExportSettings = null
                });
            }
        }
    }
}
