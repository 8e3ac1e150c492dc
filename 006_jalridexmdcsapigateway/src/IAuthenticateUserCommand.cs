/*
 * Defines a user-authentication command whose Execute takes only a cancellation token and produces
 * an AuthenticateUserDto.
 */
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    public interface IAuthenticateUserCommand
    {
        Task<AuthenticateUserDto> Execute(CancellationToken cancellationToken = new());
    }
}
