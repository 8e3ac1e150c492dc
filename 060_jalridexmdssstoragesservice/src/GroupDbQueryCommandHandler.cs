/*
 * Answers read queries about groups, chosen by the request's DbQueryType: one group by ID, every
 * group, or a group count. Handle dispatches to GetGroupById, EnumerateGroups or CountGroups, each
 * of which reads the group repository. The first two also attach the group's storages from the
 * storage repository before serializing the result to JSON. Single results travel in Content and
 * lists in ListContent. Unknown query types and any exception inside the switch become a Failed
 * response with a generic key.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace jalridex.mdss.storages.service;

internal class GroupDbQueryCommandHandler : IRequestHandler<GroupDbQueryCommandRequest, GroupDbQueryCommandResponse>
{
    private readonly IGroupRepository _groupRepository;
    private readonly IStorageRepository _storageRepository;

    public GroupDbQueryCommandHandler(IGroupRepository groupRepository, IStorageRepository storageRepository)
    {
        _groupRepository = groupRepository;
        _storageRepository = storageRepository;
    }

    public async Task<GroupDbQueryCommandResponse> Handle(GroupDbQueryCommandRequest groupDbQueryRequest, CancellationToken cancellationToken)
    {
        // This check runs before the try, so a token already cancelled on entry throws to the
        // caller instead of becoming the Failed response that the cancellation catch builds.
        cancellationToken.ThrowIfCancellationRequested();
        
        try
        {
            switch (groupDbQueryRequest.DbQueryType)
            {
                case DbQueryType.GetById:
                {
                    // GetById needs a JSON payload holding the group ID. A missing payload gets
                    // the generic error key rather than a specific message.
                    if (!groupDbQueryRequest.Content.HasValue)
                    {
                        return new GroupDbQueryCommandResponse
                        {
                            Result = HandlerResponse.ResultType.Failed,
                            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                            ResponseMessage = "An error has occurred"
                        };
                    }

                    // A null result from deserializing is answered with the same generic failure
                    // as a missing payload.
                    var getGroupByIdRequest = JsonParser<GetGroupByIdRequest>.Deserialize(groupDbQueryRequest.Content.Value);
                    if (getGroupByIdRequest == null)
                    {
                        return new GroupDbQueryCommandResponse
                        {
                            Result = HandlerResponse.ResultType.Failed,
                            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                            ResponseMessage = "An error has occurred"
                        };
                    }

                    return await GetGroupById(getGroupByIdRequest.GroupId, cancellationToken);
                }
                // EnumerateAll and CountAll ignore Content entirely.
                case DbQueryType.EnumerateAll:
                    return await EnumerateGroups(cancellationToken);
                case DbQueryType.CountAll:
                    return await CountGroups(cancellationToken);
                default:
                    // Thrown inside the try, so an unknown query type is logged by the general
                    // catch and returned as Failed.
                    throw new ArgumentOutOfRangeException(nameof(groupDbQueryRequest), groupDbQueryRequest, null);
            }
        }
        catch (OperationCanceledException operationCancelledException)
        {
            Log.Information(operationCancelledException, "Read Group Operation was canceled");
            return new GroupDbQueryCommandResponse()
            {
                Result = HandlerResponse.ResultType.Failed,
                ResponseKey = "REST_API_MSG_REST_API_MSG_OPERATION_CANCELLED",
                ResponseMessage = "Operation was cancelled"
            };
        }
        catch (Exception exception)
        {
            Log.Error(exception, "An error occured when trying to read group");
            return new GroupDbQueryCommandResponse()
            {
                Result = HandlerResponse.ResultType.Failed,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error has occurred"
            };
        }
    }

    /// <summary>
    /// Returns NotFound when no row exists. Otherwise it builds the DTO from the row plus every
    /// storage assigned to the group, taking Id from the argument rather than from the row.
    /// </summary>
    private async Task<GroupDbQueryCommandResponse> GetGroupById(string groupId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var groupSql = await _groupRepository.GetById(groupId, cancellationToken);

        if (groupSql == null)
        {
            return new GroupDbQueryCommandResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseKey = "REST_API_MSG_GET_GROUP_BY_ID_FAILED_GROUP_NOT_FOUND",
                ResponseMessage = "Failed to retrieve a group using the provided group ID. Group could not be found"
            };
        }

        var storages = await _storageRepository.GetByGroupId(groupId, cancellationToken);
        var groupDto = new GroupDto()
        {
            Id = groupId,
            Name = groupSql.Name,
            Description = groupSql.Description,
            Storages = storages.ToDto()
        };

        return new GroupDbQueryCommandResponse()
        {
            Result = HandlerResponse.ResultType.Success,
            Content = JsonParser<GroupDto>.SerializeToElement(groupDto)
        };
    }

    /// <summary>
    /// Calls the storage repository once per group, one after another, so a store with N groups
    /// costs N+1 repository calls. An empty repository yields Success with an empty list.
    /// </summary>
    private async Task<GroupDbQueryCommandResponse> EnumerateGroups(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var groupsSql = await _groupRepository.GetAll(cancellationToken);

        var groupsDto = new List<GroupDto>();

        foreach (var group in groupsSql)
        {
            var storages = await _storageRepository.GetByGroupId(group.Id, cancellationToken);
            groupsDto.Add(new GroupDto
            {
                Id = group.Id,
                Description = group.Description,
                Name = group.Name,
                Storages = storages.ToDto(),
            });
        }

        // The list goes in ListContent and Content stays null, unlike the other two query types.
        return new GroupDbQueryCommandResponse()
        {
            Result = HandlerResponse.ResultType.Success,
            ListContent = JsonParser<GroupDto>.SerializeCollection(groupsDto)
        };
    }

    private async Task<GroupDbQueryCommandResponse> CountGroups(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The count is wrapped in a CountResult object so the caller reads it from Content as
        // JSON, like any other single result.
        var groupCount = await _groupRepository.CountAll(cancellationToken);
        return new GroupDbQueryCommandResponse()
        {
            Result = HandlerResponse.ResultType.Success,
            Content = JsonParser<CountResult>.SerializeToElement(new CountResult
            {
                Count = groupCount
            })
        };
    }
}
