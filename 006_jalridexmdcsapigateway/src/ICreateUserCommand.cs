/*
 * Defines a user-creation command; Execute accepts only a cancellation token and returns a
 * CreateUserDto.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface ICreateUserCommand
    {
        Task<CreateUserDto> Execute(CancellationToken cancellationToken = default);
    }
}
