/*
 * Defines a query whose Execute returns an OnboardingDto.
 */
namespace jalridex.mdcs.api.gateway
{
    public interface IGetOnboardingDtoQuery
    {
        Task<OnboardingDto> Execute(CancellationToken cancellationToken = default);
    }
}
