/*
 * Defines a query whose Execute returns a ValidatePasswordDto.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway
{
    public interface IValidatePasswordQuery
    {
        Task<ValidatePasswordDto> Execute(CancellationToken cancellationToken = default);
    }
}
