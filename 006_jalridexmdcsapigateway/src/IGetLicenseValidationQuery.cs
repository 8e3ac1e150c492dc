/*
 * Defines a query whose Execute returns a LicenseValidationDto.
 */
namespace jalridex.mdcs.api.gateway
{
    public interface IGetLicenseValidationQuery
    {
        Task<LicenseValidationDto> Execute(CancellationToken cancellationToken = default);
    }
}
