/*
 * Deletes a group only when it exists and nothing still refers to it. Handle loads the group, then
 * asks the storage repository and then the account repository for anything tied to its ID, and
 * stops at the first blocker with a keyed error response. Only when both lists are empty does it
 * delete the row and then write a removal entry through the group log service. Cancellation and
 * any other exception are caught and turned into Failed responses by CreateErrorResponse.
 */
using MediatR;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdss.storages.service;

internal class DeleteGroupCommandHandler : IRequestHandler<DeleteGroupCommandRequest, DeleteGroupCommandResponse>
{
    private readonly IGroupRepository _groupRepository;
    private readonly IGroupLogService _groupLogService;
    private readonly IStorageRepository _storageRepository;
    private readonly IAccountRepository _accountRepository;

    public DeleteGroupCommandHandler(IGroupRepository groupRepository, IGroupLogService groupLogService,
        IStorageRepository storageRepository, IAccountRepository accountRepository)
    {
        _groupRepository = groupRepository;
        _groupLogService = groupLogService;
        _storageRepository = storageRepository;
        _accountRepository = accountRepository;
    }

    /// <summary>
    /// Checks run in a fixed order: existence, then storages, then accounts. A missing group
    /// returns NotFound before any references are looked at, and a group with both storages and
    /// accounts reports only the storages.
    /// </summary>
    public async Task<DeleteGroupCommandResponse> Handle(DeleteGroupCommandRequest deleteGroupRequest, CancellationToken cancellationToken)
    {
        try
        {
            // This call sits inside the try, so a token already cancelled on entry ends in the
            // OperationCanceledException catch and returns a Failed response instead of throwing
            // to the caller.
            cancellationToken.ThrowIfCancellationRequested();
            
            var groupSql = await _groupRepository.GetById(deleteGroupRequest.GroupId, cancellationToken);
            if (groupSql == null)
            {
                var notFoundResponse = CreateErrorResponse(
                    HandlerResponse.ResultType.NotFound,
                    "REST_API_MSG_DELETE_GROUP_FAILED_NOT_FOUND",
                    "Unable to delete group. The requested group was not found in the database");
                // The group ID is passed as a message parameter so the text behind the response
                // key can name the missing group.
                notFoundResponse.ResponseMessageParams.Add("groupId", deleteGroupRequest.GroupId);
                return notFoundResponse;
            }

            var storageIds = await _storageRepository.GetByGroupId(deleteGroupRequest.GroupId, cancellationToken);
            if (storageIds.Any())
            {
                var failedResponse = CreateErrorResponse(
                    HandlerResponse.ResultType.Failed,
                    "REST_API_MSG_GROUP_STILL_HAS_STORAGE_IDS",
                    "Failed to delete group because it still has storages");
                // Example: storages with IDs s1 and s2 give the parameter value "s1,s2".
                failedResponse.ResponseMessageParams.Add("storageIds", string.Join(",", storageIds.Select(s => s.Id)));
                return failedResponse;
            }

            // Reached only when no storage belongs to the group; the account lookup uses the
            // loaded row's Id.
            var accountIds = await _accountRepository.GetByGroupId(groupSql.Id, cancellationToken);
            if (accountIds.Any())
            {
                var failedResponse = CreateErrorResponse(
                    HandlerResponse.ResultType.Failed,
                    "REST_API_MSG_GROUP_STILL_ASSOCIATED_TO_ACCOUNT_IDS",
                    "Failed to delete group because it is still associated with one or more accounts");
                failedResponse.ResponseMessageParams.Add("accountIds", string.Join(",", accountIds.Select(s => s.Id)));
                return failedResponse;
            }

            // The DTO and its log info are built before the delete so that the failure log and the
            // removal log still have the group's data once the row is gone.
            var groupDto = groupSql.ToDto();
            var groupLogInfo = groupDto.GetLogInfo();
            var deleted = await _groupRepository.Delete(deleteGroupRequest.GroupId, cancellationToken);
            // A false result, as opposed to an exception, is logged with the group's structured
            // log template and returned as Failed without writing a removal log entry.
            if (!deleted)
            {
                Log.Error("Group " + groupLogInfo.Template + " could not be removed", groupLogInfo.DataObjects);
                return CreateErrorResponse(
                    HandlerResponse.ResultType.Failed,
                    "REST_API_MSG_DELETE_STORAGE_FAILED_CANNOT_REMOVE_DB_ENTRY",
                    "Unable to delete storage. There was a problem with the database");
            }

            // Written only after a successful delete. If this call throws, the general catch
            // returns Failed even though the row has already been removed.
            await _groupLogService.LogRemoveGroup(groupDto, deleteGroupRequest.UserInfo, cancellationToken);

            return new DeleteGroupCommandResponse()
            {
                Result = HandlerResponse.ResultType.Success
            };
        }
        catch (OperationCanceledException operationCancelledException)
        {
            // Cancellation is logged at Information level, kept apart from the generic error path
            // that follows.
            Log.Information(operationCancelledException, "Delete Group Operation was canceled");
            return CreateErrorResponse(
                HandlerResponse.ResultType.Failed,
                "REST_API_MSG_REST_API_MSG_OPERATION_CANCELLED",
                "Operation was cancelled");
        }
        catch (Exception exception)
        {
            // Any other failure from the repositories or the log service lands here; the details
            // stay in the log and the caller gets only the generic key.
            Log.Error(exception, "An error occurred when trying to delete group");

            return CreateErrorResponse(
                HandlerResponse.ResultType.Failed,
                "REST_API_MSG_AN_ERROR_OCCURRED",
                "An error has occurred");
        }
    }

    /// <summary>
    /// Shared builder for every non-success outcome of Handle. It sets no message parameters, so
    /// callers add those to the returned object.
    /// </summary>
    private static DeleteGroupCommandResponse CreateErrorResponse(HandlerResponse.ResultType result, string responseKey, string responseMessage)
    {
        return new DeleteGroupCommandResponse()
        {
            Result = result,
            ResponseKey = responseKey,
            ResponseMessage = responseMessage
        };
    }
}
