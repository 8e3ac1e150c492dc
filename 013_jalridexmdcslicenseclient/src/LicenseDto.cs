/*
 * Serializable license data shape. Unlike GetLicenseQueryResponse, Expiration is nullable, so a
 * missing expiry can be told apart from zero.
 */
using System;

namespace jalridex.mdcs.license.client;

[Serializable]
public sealed class LicenseDto
{
    public string Id { get; set; }
    public string ActivationKey { get; set; }
    public string ProductId { get; set; }
    public string ProductName { get; set; }
    public long? Expiration { get; set; }
    public string DeploymentId { get; set; }
    public string LicenseContent { get; set; }
    public LicenseValidationDto LicenseValidation { get; set; }
}
