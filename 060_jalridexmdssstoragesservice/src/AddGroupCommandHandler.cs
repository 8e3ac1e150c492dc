/*
 * Creates a group. Handle rejects a name that is already in use, ignoring case. It then builds a
 * row with a new time-ordered Id and saves it. Next it points each requested storage at the new
 * group and invalidates that storage's cache entry, then logs the action. Failures, cancellation
 * and any exception inside the try become InternalServerError responses with a message key instead
 * of being thrown.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.caching;
using Serilog;

namespace jalridex.mdss.storages.service;

internal class AddGroupCommandHandler(IGroupRepository groupRepository, IStorageRepository storageRepository, 
    ICachedProviderFactory cachedProviderFactory, IGroupLogService groupLogService) : IRequestHandler<AddGroupCommandRequest, AddGroupCommandResponse>
{
    private IGroupRepository _groupRepository = groupRepository;
    private IStorageRepository _storageRepository = storageRepository;
    private IGroupLogService _groupLogService = groupLogService;

    /// <summary>
    /// Built once per handler from the factory; a null factory, or one returning null, throws
    /// ArgumentNullException while the handler is constructed.
    /// </summary>
    private readonly ICachedProvider<NewStorage> _storageCachedProvider = cachedProviderFactory?.CreateStorageCachedProvider() 
                                                                          ?? throw new ArgumentNullException(nameof(cachedProviderFactory));

    public async Task<AddGroupCommandResponse> Handle(AddGroupCommandRequest addGroupRequest, CancellationToken cancellationToken)
    {
        // Sits outside the try, so a token already cancelled on entry throws to the caller instead
        // of producing the cancelled response below.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // The full list backs the case-insensitive scan below; for example an existing
            // "Finance" blocks a request named "finance" through the OrdinalIgnoreCase comparison,
            // whatever GetByName returns.
            var groupsSql = await _groupRepository.GetAll(cancellationToken);

            // Return error response if group with same name already exists
            if (await _groupRepository.GetByName(addGroupRequest.GroupInformation.Name, cancellationToken) != null
                || groupsSql.Any(group => string.Equals(group.Name, addGroupRequest.GroupInformation.Name, StringComparison.OrdinalIgnoreCase)))
            {
                Log.Error("Failed to add group. Group with the same name exists (name: {Name}).", addGroupRequest.GroupInformation.Name);
                return CreateAddGroupCommandErrorResponse(
                    HandlerResponse.ResultType.InternalServerError,
                    "REST_API_MSG_FAILED_ACTION_GROUP_WITH_SAME_NAME_EXISTS",
                    "Unable to perform action. A group with the same name already exists");
            }

            var newGroupSql = CreateGroup(addGroupRequest);

            // Add reports failure as false rather than throwing, and no storage is touched in that
            // case.
            if (!await _groupRepository.Add(newGroupSql, cancellationToken))
            {
                Log.Error("Failed to add group to database (name: {Name}).", addGroupRequest.GroupInformation.Name);
                return CreateAddGroupCommandErrorResponse(HandlerResponse.ResultType.InternalServerError, 
                    "REST_API_MSG_FAILED_TO_ADD_GROUP_TO_DATABASE", "Failed to add group to database.");
            }

            // Runs only after the group row is saved, so storages receive an Id that exists; an
            // exception here reaches the general catch with the group already stored.
            await UpdateStorages(addGroupRequest, newGroupSql, cancellationToken);

            await _groupLogService.LogAddGroup(newGroupSql.ToDto(), addGroupRequest.UserInfo, cancellationToken);

            return new AddGroupCommandResponse
            {
                Result = HandlerResponse.ResultType.Ok,
                Group = newGroupSql.ToDto()
            };
        }
        catch (OperationCanceledException oce)
        {
            // This catch must stay ahead of the general one, since C# rejects a catch for a
            // derived exception placed after catch (Exception).
            Log.Information(oce, "Add Group Operation was canceled");
            return CreateAddGroupCommandErrorResponse(
                HandlerResponse.ResultType.InternalServerError, 
                "REST_API_MSG_REST_API_MSG_OPERATION_CANCELLED",
                "Operation was cancelled");
        }
        catch (Exception e)
        {
            Log.Error(e, "There was an error trying to add group");
            return CreateAddGroupCommandErrorResponse(HandlerResponse.ResultType.InternalServerError, 
                "REST_API_MSG_AN_ERROR_OCCURRED", "An error has occurred");
        }
    }
    /// <summary>
    /// Walks StorageIds one at a time in order; an empty list changes nothing. Dropping the cache
    /// entry after each write makes the next read of that storage reload it with the new group.
    /// </summary>
    private async Task UpdateStorages(AddGroupCommandRequest addGroupRequest, GroupSql newGroupSql, CancellationToken cancellationToken)
    {
        foreach (var storageId in addGroupRequest.GroupInformation.StorageIds)
        {
            await _storageRepository.Update(storageId, StorageUpdateDefinitions.UpdateGroup(newGroupSql.Id), cancellationToken);

            await _storageCachedProvider.InvalidateEntry(storageId, cancellationToken);
        }
    }
    private static AddGroupCommandResponse CreateAddGroupCommandErrorResponse(HandlerResponse.ResultType resultType, string responseKey, string responseMessage)
    => new AddGroupCommandResponse()
    {
        Result = resultType,
        ResponseKey = responseKey,
        ResponseMessage = responseMessage
    };

    /// <summary>
    /// Guid.CreateVersion7 yields a time-ordered Id, stored here in its string form.
    /// </summary>
    private static GroupSql CreateGroup(AddGroupCommandRequest addGroupRequest)
    => new GroupSql()
    {
        Id = Guid.CreateVersion7().ToString(),
        Name = addGroupRequest.GroupInformation.Name,
        Description = addGroupRequest.GroupInformation.Description
    };
}
