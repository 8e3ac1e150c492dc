/*
 * License query result holding the stored license fields, the current deployment id and a
 * validation status. The handlers fill ValidationResultType by numeric cast from the service's
 * result, so values 0, 1 and 2 must stay aligned with the service. CommunicationError (100) is set
 * only locally.
 */
using System;
using jalridex.mdcs.common;

namespace jalridex.mdcs.license.client;

[Serializable]
public sealed class GetLicenseQueryResponse : HandlerResponse
{
    public string Id { get; set; }
    public string ActivationKey { get; set; }
    public string ProductId { get; set; }
    public string ProductName { get; set; }
    public long Expiration { get; set; }
    public string DeploymentId { get; set; }
    public string LicenseContent { get; set; }
    public string CurrentDeploymentId { get; set; }
    public LicenseValidationDto LicenseValidation { get; set; }
}

[Serializable]
public sealed class LicenseValidationDto
{
    public enum ValidationResultType
    {
        Valid,
        Expired,
        NotFound,
        CommunicationError = 100
    }

    public ValidationResultType ValidationResult { get; set; }
}
