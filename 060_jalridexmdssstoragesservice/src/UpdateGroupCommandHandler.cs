/*
 * Updates a group's name and description after checking that the group exists and that no other
 * group already uses the requested name. Handle loads the current row and compares the new name
 * case-insensitively against every other group. It then merges the request values over the old
 * ones in CreateGroupSql, writes them with an update definition and logs the change. On success
 * the response carries the updated group as a DTO; every failure, including a missing group,
 * returns Failed with its own key.
 */
using MediatR;
using jalridex.mdcs.common;
using Serilog;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.storages.service;

internal sealed class UpdateGroupCommandHandler : IRequestHandler<UpdateGroupCommandRequest, UpdateGroupCommandResponse>
{
    private readonly IGroupRepository _groupRepository;
    private readonly IGroupLogService _groupLogService;

    public UpdateGroupCommandHandler(IGroupRepository groupRepository, IGroupLogService groupLogService)
    {
        _groupRepository = groupRepository;
        _groupLogService = groupLogService;
    }

    public async Task<UpdateGroupCommandResponse> Handle(UpdateGroupCommandRequest updateGroupRequest, CancellationToken cancellationToken)
    {
        // Placed before the try, so a token cancelled on entry throws to the caller instead of
        // returning the cancellation response.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var oldGroupSql = await _groupRepository.GetById(updateGroupRequest.GroupId, cancellationToken);
            if (oldGroupSql == null)
            {
                // A missing group yields Failed here, not NotFound as in the delete handler.
                return CreateUpdateGroupErrorResponse(
                    HandlerResponse.ResultType.Failed,
                    "REST_API_MSG_FAILED_TO_UPDATE_GROUP_NOT_FOUND",
                    "Unable to update group. The requested group was not found in the database");
            }

            var groupSqls = await _groupRepository.GetAll(cancellationToken);
            // The group being updated is excluded, so keeping its own name or changing only its
            // letter case does not count as a clash.
            var existingGroupsSql = groupSqls.Where(s => s.Id != oldGroupSql.Id).ToList();
            if (DoesGroupWithSameNameAlreadyExist(existingGroupsSql, updateGroupRequest.GroupInformation.Name))
            {
                return CreateUpdateGroupErrorResponse(
                    HandlerResponse.ResultType.Failed,
                    "REST_API_MSG_FAILED_ACTION_GROUP_WITH_SAME_NAME_EXISTS",
                    "Unable to perform action. A group with the same name already exists");
            }

            // Built from the request and the old row; CreateGroupSql decides which values win.
            var newGroupSql = CreateGroupSql(updateGroupRequest, oldGroupSql);
            var updated = await _groupRepository.Update(oldGroupSql.Id, GroupUpdateDefinitions.Update(newGroupSql), cancellationToken);
            if (!updated)
            {
                return CreateUpdateGroupErrorResponse(
                    HandlerResponse.ResultType.Failed,
                    "REST_API_MSG_UPDATE_STORAGE_FAILED_CANNOT_UPDATE_DB_ENTRY",
                    "Unable to update storage. There was a problem with the database");
            }

            var newGroupDto = newGroupSql.ToDto();
            // Logged only after the update succeeds, with the merged values rather than the raw
            // request.
            await _groupLogService.LogUpdateGroup(newGroupDto, updateGroupRequest.UserInfo, cancellationToken);

            return new UpdateGroupCommandResponse()
            {
                Result = HandlerResponse.ResultType.Success,
                UpdatedGroup = newGroupDto,
            };
        }
        catch (OperationCanceledException operationCancelledException)
        {
            Log.Information(operationCancelledException, "Update Group Operation was canceled");
            return CreateUpdateGroupErrorResponse(
                HandlerResponse.ResultType.Failed,
                "REST_API_MSG_REST_API_MSG_OPERATION_CANCELLED",
                "Operation was cancelled");
        }
        catch (Exception exception)
        {
            Log.Error(exception, "An error occured when trying to update group");
            return CreateUpdateGroupErrorResponse(
                HandlerResponse.ResultType.Failed,
                "REST_API_MSG_AN_ERROR_OCCURRED",
                "An error has occurred");
        }
    }

    /// <summary>
    /// Case-insensitive ordinal match: "Alpha" clashes with an existing "ALPHA" but not with "Alpha
    /// " that has a trailing space.
    /// </summary>
    private static bool DoesGroupWithSameNameAlreadyExist(IEnumerable<GroupSql> existingGroupsSql, string name)
    {
        return existingGroupsSql.Any(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    private static UpdateGroupCommandResponse CreateUpdateGroupErrorResponse(
        HandlerResponse.ResultType resultType, string responseKey, string responseMessage)
    {
        return new UpdateGroupCommandResponse()
        {
            Result = resultType,
            ResponseKey = responseKey,
            ResponseMessage = responseMessage
        };
    }

    /// <summary>
    /// Null request fields keep the old values. A request with Name "Beta" and no Description
    /// renames the group and leaves its description unchanged. The ID is taken from the request,
    /// the same value used to load the old row.
    /// </summary>
    private static GroupSql CreateGroupSql(UpdateGroupCommandRequest updateGroupRequest, GroupSql oldGroupSql)
    {
        return new GroupSql()
        {
            Id = updateGroupRequest.GroupId,
            Name = updateGroupRequest.GroupInformation.Name ?? oldGroupSql.Name,
            Description = updateGroupRequest.GroupInformation.Description ?? oldGroupSql.Description
        };
    }
}
