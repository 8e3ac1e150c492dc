/*
 * Exposes two admin-only HTTP endpoints that move the system's configuration out of and into a
 * JSON file. Export asks the mediator for the chosen settings. When the license is included,
 * export also deactivates the license, audits that attempt and stops with 400 or 404 on failure;
 * otherwise it audits the export and streams the serialized settings back. Import reads the
 * uploaded file into a string and hands it to the import pipeline with the caller's id. It then
 * audits any license activation and the import itself, and maps the pipeline's result type to 200
 * or 400.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using jalridex.mdcs.common;
using jalridex.mdcs.import.data;
using jalridex.mdcs.models;
using Swashbuckle.AspNetCore.Annotations;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Every action requires the named authorization policy, so callers who fail it never reach these
/// methods.
/// </summary>
[Route("api/[controller]")]
[ApiController]
[Authorize(Policy = "HasLocalOrSsoAdministrativePrivileges")]
[SwaggerTag("Import or export configuration file")]
public class ConfigurationController : Microsoft.AspNetCore.Mvc.ControllerBase
{
    private readonly MediatR.IMediator _mediator;
    private readonly IImportSettingsPipeline _importSettingsPipeline;
    private readonly ILicensingCommandFactory _licensingCommandFactory;

    public ConfigurationController(
        IMediator        mediator,
        IImportSettingsPipeline importSettingsPipeline,
        ILicensingCommandFactory licensingCommandFactory)
    {
        // Each dependency is checked at construction, so a missing registration fails when the
        // controller is built and not partway through a request.
        _mediator        = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _importSettingsPipeline = importSettingsPipeline ?? throw new ArgumentNullException(nameof(importSettingsPipeline));
        _licensingCommandFactory =
            licensingCommandFactory ?? throw new ArgumentNullException(nameof(licensingCommandFactory));
    }

    [HttpGet("export")]
    [SwaggerOperation(summary: "Export configuration file")]
    public async Task<IActionResult> ExportSettings(
        [FromQuery] bool exportLicense,
        [FromQuery] bool exportSmtp,
        [FromQuery] bool exportEmailNotifications,
        CancellationToken cancellationToken = default)
    {
        // Stops before any query or license change if the request was already cancelled.
        cancellationToken.ThrowIfCancellationRequested();

        // The three flags choose which optional sections the mediator query puts into the exported
        // settings; the settings are fetched before any license step runs.
        var exportedSettings = await _mediator.Send(new ExportSettingsQueryRequest()
            {
                ExportSettingsParameters = new ExportSettingsParameters
                {
                    ShouldExportLicense = exportLicense,
                    ShouldExportSmtpSettings = exportSmtp,
                    ShouldExportEmailNotificationsSettings = exportEmailNotifications
                }
            },
            cancellationToken).ConfigureAwait(false);

        if (exportLicense)
        {
            // Including the license in an export also runs the deactivation command on this
            // installation.
            var resultDeactivationDto = await _licensingCommandFactory.DeactivationCommand()
                .Execute(cancellationToken)
                .ConfigureAwait(false);

            // Published before the result is checked, so failed deactivations are audited as well
            // as successful ones.
            await _mediator.Publish(new LicenseDeactivationAuditNotification
            {
                RequestUserId = this.GetCurrentUserId(),
                DeactivationDto = resultDeactivationDto
            }, cancellationToken).ConfigureAwait(false);

            // Only Success lets the export continue; the two deactivation failures give 400 and
            // NotFound gives 404, each with the DTO as body, and any other value throws.
            switch (resultDeactivationDto.Result)
            {
                case DeactivationDto.ResultType.Success:
                    break;
                case DeactivationDto.ResultType.FailedToDeactivate:
                case DeactivationDto.ResultType.FailedToDeactivateDeploymentIdMalformed:
                    return BadRequest(resultDeactivationDto);
                case DeactivationDto.ResultType.NotFound:
                    return NotFound(resultDeactivationDto);
                default:
                    throw new ArgumentOutOfRangeException(nameof(resultDeactivationDto.Result));
            }
        }

        // Reached only when the license was not requested or was deactivated successfully.
        await _mediator.Publish(new ExportConfigAuditNotification
        {
            RequestUserId = this.GetCurrentUserId(),
            ExportLicense = exportLicense,
            ExportSmtp    = exportSmtp
        }, cancellationToken).ConfigureAwait(false);
        
        var serializedSettings = JsonParser<ImportExportSettings>.Serialize(exportedSettings.ImportExportSettings);
        
        // A null serialization result is reported as a bare 500 with no body.
        if (serializedSettings is null)
        {
            return StatusCode(StatusCodes.Status500InternalServerError);
        }
        
        // Returned as a binary attachment with a fixed file name, so the client receives a
        // download and not inline JSON.
        return File(serializedSettings.ToStream(), "application/octet-stream", "mdss-config.json");
    }

    [HttpPost("import")]
    [SwaggerOperation(summary: "Import configuration file")]
    public async Task<ActionResult<ImportSettingsCommandResponse>> ImportSettings(
        [FromForm]  ImportParameters importParameters,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var requestUserId = this.GetCurrentUserId();
        // The whole upload is read into one string; disposing the reader at method end also closes
        // the upload stream.
        using var configurationReader = new StreamReader(importParameters.ConfigurationFile.OpenReadStream());
        var importSettingsCommandResponse = await _importSettingsPipeline.Handle(new ImportSettingsCommandRequest
        {
            JsonConfiguration = await configurationReader.ReadToEndAsync(cancellationToken).ConfigureAwait(false),
            RequestUserId = requestUserId
        }, cancellationToken).ConfigureAwait(false);
        
        // A non-null activation result means the pipeline tried to activate a license from the
        // imported file, so that attempt is audited as an online activation whatever its outcome.
        if(importSettingsCommandResponse.ActivationDto is not null)
        {
            await _mediator.Publish(new LicenseActivationAuditNotification
            {
                RequestUserId    = this.GetCurrentUserId(),
                ActivationDto    = importSettingsCommandResponse.ActivationDto,
                LicenseAction = LicenseAction.OnlineActivation
            }, cancellationToken).ConfigureAwait(false);
        }
        
        // The import itself is always audited, with the full response, before the result is
        // mapped.
        await _mediator.Publish(new ImportConfigAuditNotification
        {
            RequestUserId    = this.GetCurrentUserId(),
            ImportSettingsCommandResponse = importSettingsCommandResponse
        }, cancellationToken).ConfigureAwait(false);

        // Success gives 200 and each of the five listed failure types gives 400, all with the
        // response as body; an unlisted result type throws.
        return importSettingsCommandResponse.Result switch
               {
            ImportSettingsCommandResponse.ResultType.Success 
                => Ok(importSettingsCommandResponse),
            ImportSettingsCommandResponse.ResultType.FailedToUpgradeConfigFile
                => BadRequest(importSettingsCommandResponse),
            ImportSettingsCommandResponse.ResultType.FailedRequestBodyIsEmpty
                => BadRequest(importSettingsCommandResponse),
            ImportSettingsCommandResponse.ResultType.FailedToActivateLicense
                => BadRequest(importSettingsCommandResponse),
            ImportSettingsCommandResponse.ResultType.FailedToDeserializeConfigFile
                => BadRequest(importSettingsCommandResponse),
            ImportSettingsCommandResponse.ResultType.FailedOutdatedVersion
                => BadRequest(importSettingsCommandResponse),
            _ => throw new ArgumentOutOfRangeException(nameof(importSettingsCommandResponse.Result))
        };
    }
}
