/*
 * Validation response that adds the LicenseValidation status to the HandlerResponse result fields.
 */
using System;
using jalridex.mdcs.common;

namespace jalridex.mdcs.license.client;

[Serializable]
public sealed class ValidateLicenseCommandResponse : HandlerResponse
{
    public LicenseValidationDto LicenseValidation { get; set; }
}
