/*
 * Imports a group from a DTO, either overwriting an existing group with the same ID or adding a
 * new one. When the ID is new but the name is already taken, the group is added under a name made
 * unique with a GUID suffix. A successful write is recorded through the group log service as an
 * added group. A false repository result, cancellation or an exception each produce a Failed
 * response.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace jalridex.mdss.storages.service;

internal class ImportGroupCommandHandler : IRequestHandler<ImportGroupCommandRequest, ImportGroupCommandResponse>
{
    private readonly IGroupRepository _groupRepository;
    private readonly IGroupLogService _groupLogService;

    public ImportGroupCommandHandler(IGroupRepository groupRepository, IGroupLogService groupLogService)
    {
        _groupRepository = groupRepository;
        _groupLogService = groupLogService;
    }

    public async Task<ImportGroupCommandResponse> Handle(ImportGroupCommandRequest importGroupRequest, CancellationToken cancellationToken)
    {
        // This check is outside the try, so a token already cancelled on entry throws to the
        // caller rather than returning the cancellation response.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var importGroupSql = new GroupSql()
            {
                Id = importGroupRequest.Group.Id,
                Description = importGroupRequest.Group.Description,
                Name = importGroupRequest.Group.Name
            };

            var existingGroupSqlById = await _groupRepository.GetById(importGroupSql.Id, cancellationToken);
            bool isGroupCreatedSuccessfully;
            // Both lookups run before the branch, though the name match is used only when no group
            // has the imported ID.
            var existingGroupSqlByName = await _groupRepository.GetByName(importGroupSql.Name, cancellationToken);

            if (existingGroupSqlById != null)
            {
                // An ID match wins over any name clash: the existing row is updated with the
                // imported values, and the name is not checked against other groups.
                isGroupCreatedSuccessfully = await _groupRepository.Update(existingGroupSqlById.Id, GroupUpdateDefinitions.Update(importGroupSql), cancellationToken);
            }
            else if (existingGroupSqlByName != null)
            {
                // Example: importing "Alpha" with a new ID while "Alpha" already exists stores
                // "Alpha_" followed by a time-ordered version 7 GUID, keeping the imported ID and
                // description.
                var uniqueName = $"{importGroupSql.Name}_{Guid.CreateVersion7()}";
                importGroupSql = new GroupSql()
                {
                    Id = importGroupRequest.Group.Id,
                    Description = importGroupSql.Description,
                    Name = uniqueName
                };
                isGroupCreatedSuccessfully = await _groupRepository.Add(importGroupSql, cancellationToken);
            }
            else
            {
                isGroupCreatedSuccessfully = await _groupRepository.Add(importGroupSql, cancellationToken);
            }
            // Built from the possibly renamed row, so both the failure log and the add log show
            // the name actually stored.
            var groupDto = importGroupSql.ToDto();
            if (!isGroupCreatedSuccessfully)
            {
                var groupLogInfo = groupDto.GetLogInfo();
                Log.Error(groupLogInfo.Template + " was not imported.", groupLogInfo.DataObjects);
                // This failure carries no response key or message, unlike the ones built by
                // CreateErrorResponse.
                return new ImportGroupCommandResponse()
                {
                    Result = HandlerResponse.ResultType.Failed,
                };
            }

            // Logged as an addition even when the update branch ran.
            await _groupLogService.LogAddGroup(groupDto, importGroupRequest.UserInfo, cancellationToken);

            return new ImportGroupCommandResponse()
            {
                Result = HandlerResponse.ResultType.Success,
            };
        }
        catch (OperationCanceledException operationCancelledException)
        {
            Log.Information(operationCancelledException, "Import Group Operation was canceled");
            return CreateErrorResponse(
                "REST_API_MSG_REST_API_MSG_OPERATION_CANCELLED",
                "Operation was cancelled");
        }
        catch (Exception exception)
        {
            Log.Error(exception, "An error occured when trying to import group");

            return CreateErrorResponse(
                "REST_API_MSG_AN_ERROR_OCCURRED",
                "An error has occurred");
        }
    }

    private static ImportGroupCommandResponse CreateErrorResponse(string responseKey, string responseMessage)
    {
        return new ImportGroupCommandResponse()
        {
            Result = HandlerResponse.ResultType.Failed,
            ResponseKey = responseKey,
            ResponseMessage = responseMessage
        };
    }
}
