/*
 * Shared CM8 helpers for the report and config-sync jobs. One checks that the stored OCM record is
 * enrolled for CM8 and has its connection fields filled in; the other reports the current license
 * state to CM8. Both jobs skip their cycle when enrollment validation returns null, and otherwise
 * pass the returned API key into their later CM8 calls.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.license.client;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using jalridex.mdss.ocm;

namespace jalridex.mdcs.job.dispatcher;

internal static class Cm8JobHelpers
{
  internal static Task<OcmInformation?> ValidateCm8EnrollmentAsync(ISettingsRepository settingsRepository,
    IOcmInformationRepository ocmInformationRepository,
    string jobName,
    CancellationToken cancellationToken)
  {
    return OcmEnrollmentHelpers.ValidateEnrollmentAsync(
      settingsRepository,
      ocmInformationRepository,
      jobName,
      CheckOcmInformation,
      CheckOcmFields,
      cancellationToken);
  }

  private static bool CheckOcmInformation(OcmInformation ocmInformation)
  {
    // CmVersion must be exactly the string "8", so a value such as "8.0" does not count as CM8.
    return ocmInformation.EnrollStatus == EnrollStatus.Enrolled && ocmInformation.CmVersion == "8";
  }

  private static bool CheckOcmFields(OcmInformation ocmInformation)
  {
    return !string.IsNullOrWhiteSpace(ocmInformation.ServerApi) &&
           !string.IsNullOrWhiteSpace(ocmInformation.ApiKey) &&
           !string.IsNullOrWhiteSpace(ocmInformation.DeploymentId);
  }

  internal static async Task<string> PushCm8LicenseStatusAsync(IMediator mediator, ICm8ApiClient cm8ApiClient,
    string serverApi, string apiKey, string deploymentId,
    string jobName, CancellationToken cancellationToken)
  {
    try
    {
      var licenseResponse = await mediator.Send(new GetLicenseQueryRequest(), cancellationToken);
      // A failed query or a missing LicenseValidation counts as unlicensed; neither throws.
      var isLicensed = licenseResponse.Result == HandlerResponse.ResultType.Success
        && licenseResponse.LicenseValidation?.ValidationResult ==
        LicenseValidationDto.ValidationResultType.Valid;

      var updatedApiKey = await cm8ApiClient.PutLicenseStatusAsync(
        serverApi, apiKey, deploymentId,
        isLicensed, licenseResponse.LicenseContent ?? string.Empty,
        cancellationToken);
      // A null from the client means the existing key stays in use. The catch below also returns
      // the old key, so a failed push never aborts the caller's cycle.
      return updatedApiKey ?? apiKey;
    }
    catch (Exception ex)
    {
      Serilog.Log.Warning(ex,
        "{JobName}: License status push to CM8 failed",
        jobName);
      return apiKey;
    }
  }
}
