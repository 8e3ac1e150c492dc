/*
 * Defines a registration command whose Execute takes only cancellation and returns a
 * RegisterUserDto.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    public interface IRegisterUserCommand
    {
        Task<RegisterUserDto> Execute(CancellationToken cancellationToken = default);
    }
}
