/*
 * Defines a role-update command whose Execute takes only cancellation and returns an
 * UpdateUserRoleDto.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IUpdateUserRoleCommand
    {
        Task<UpdateUserRoleDto> Execute(CancellationToken cancellationToken = default);
    }
}
