/*
 * Handles a bulk request of action and resource pairs by loading every stored permission once,
 * keying each as "Action:Resource", and inserting only the definitions whose key is not already
 * present. Each new permission gets a version 7 Guid and is written one at a time through the
 * repository, and the handler returns success whenever it runs to completion, however many were
 * inserted.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;

namespace jalridex.mdss.identity.service;

internal sealed class AddPermissionsCommandHandler : IRequestHandler<AddPermissionsCommandRequest, AddPermissionsCommandResponse>
{
    private readonly IAbacRepository _abacRepository;

    public AddPermissionsCommandHandler(IAbacRepository AbacRepository)
    {
        _abacRepository = AbacRepository;
    }

    public async Task<AddPermissionsCommandResponse> Handle(AddPermissionsCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var existing = await _abacRepository.GetAllPermissions(cancellationToken);
        // Ordinal comparison means keys that differ only in case, such as "Read:Users" and
        // "read:users", count as distinct permissions and both get stored.
        var existingSet = existing
            .Select(p => $"{p.Action}:{p.Resource}")
            .ToHashSet(StringComparer.Ordinal);

        var added = 0;
        foreach (var def in request.PermissionDefinitions)
        {
            var key = $"{def.Action}:{def.Resource}";
            if (existingSet.Contains(key))
            {
                continue;
            }

            var permission = new Permission
            {
                Id = Guid.CreateVersion7(),
                Action = def.Action,
                Resource = def.Resource
            };
            await _abacRepository.AddPermission(permission, cancellationToken);
            added++;
        }

        return new AddPermissionsCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request"
        };
    }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class AddPermissionsCommandRequest : IRequest<AddPermissionsCommandResponse>
{
    /// <summary>
    /// Each entry supplies an action and a resource; an empty list returns success with nothing
    /// written.
    /// </summary>
    public required List<PermissionDefinitionDto> PermissionDefinitions { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class AddPermissionsCommandResponse : HandlerResponse;
