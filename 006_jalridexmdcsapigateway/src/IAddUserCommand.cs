/*
 * Defines a user-adding command; Execute takes only a cancellation token and yields a
 * RegisterUserDto.
 */
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    public interface IAddUserCommand
    {
        Task<RegisterUserDto> Execute(CancellationToken cancellationToken = new());
    }
}
