/*
 * Lists users for one of four query kinds. Each kind chooses a set of roles to filter on and
 * forwards the caller's paging, search and ordering values unchanged in a GetUsersQueryRequest
 * sent through the mediator. The mediator's response is returned as is, so the role list is the
 * only thing the kinds change. Only the tenant-active kind reads the deployment-type setting,
 * which can narrow its roles. An unrecognized kind throws instead of returning an error response.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace jalridex.mdss.identity.service;

internal sealed class GetUsersPipeline : IGetUsersPipeline
{
    private readonly IMediator _mediator;
    private readonly ISettingsRepository _settingsRepository;

    public GetUsersPipeline(IMediator mediator, ISettingsRepository settingsRepository)
    {
        _mediator = mediator;
        _settingsRepository = settingsRepository;
    }

    public async Task<GetUsersPipelineResponse> Handle(GetUsersPipelineRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // This is the default list of five administrator roles. Only the tenant-active case can
        // keep it, when the deployment is not cloud; every other case assigns its own list.
        var roles = new List<UserRole> { UserRole.SsoAdministrator, UserRole.SsoReadOnlyAdministrator, UserRole.TenantAdministrator, UserRole.Administrator, UserRole.ReadOnlyAdministrator };
        switch (request.Type)
        {
            case UsersQueryType.TenantActiveUsers:
                {
                    var deploymenTypeSetting = await _settingsRepository.GetDeploymentType(cancellationToken);
                    // On a cloud deployment the list drops SsoAdministrator and
                    // TenantAdministrator, leaving three roles. A missing setting passes null into
                    // the comparison.
                    if (DeploymentType.Cloud.EqualsString(deploymenTypeSetting?.Value))
                    {
                        roles = new List<UserRole>() { UserRole.SsoReadOnlyAdministrator, UserRole.ReadOnlyAdministrator, UserRole.Administrator };
                    }

                    return await _mediator.Send(new GetUsersQueryRequest
                    {
                        StartIndex = request.StartIndex,
                        Count = request.Count,
                        SearchTerm = request.SearchTerm,
                        OrderBy = request.OrderBy,
                        OrderType = request.OrderType,
                        Roles = roles
                    }, cancellationToken);
                }
            case UsersQueryType.NewUsers:
                // New users are selected by the None role alone, so a user already holding any
                // listed role is left out.
                roles = new List<UserRole>() { UserRole.None };
                return await _mediator.Send(new GetUsersQueryRequest
                {
                    StartIndex = request.StartIndex,
                    Count = request.Count,
                    SearchTerm = request.SearchTerm,
                    OrderBy = request.OrderBy,
                    OrderType = request.OrderType,
                    Roles = roles
                }, cancellationToken);

            case UsersQueryType.AllActiveUsers:
                // These are the same five roles as the default list, in another order. This kind
                // never consults the deployment type.
                roles = new List<UserRole>() { UserRole.SsoAdministrator, UserRole.TenantAdministrator, UserRole.SsoReadOnlyAdministrator, UserRole.ReadOnlyAdministrator, UserRole.Administrator };
                return await _mediator.Send(new GetUsersQueryRequest
                {
                    StartIndex = request.StartIndex,
                    Count = request.Count,
                    SearchTerm = request.SearchTerm,
                    OrderBy = request.OrderBy,
                    OrderType = request.OrderType,
                    Roles = roles
                }, cancellationToken);

            case UsersQueryType.GetAllWithRole:
                // A null FilterRole becomes the enum's default (zero) value instead of an error,
                // so the query still runs with one role.
                roles = new List<UserRole>() { request.FilterRole.GetValueOrDefault() };
                return await _mediator.Send(new GetUsersQueryRequest
                {
                    StartIndex = request.StartIndex,
                    Count = request.Count,
                    SearchTerm = request.SearchTerm,
                    OrderBy = request.OrderBy,
                    OrderType = request.OrderType,
                    Roles = roles
                }, cancellationToken);
            default:
                // Reached for enum values not handled above, including integers cast to
                // UsersQueryType outside its handled members.
                throw new ArgumentOutOfRangeException(nameof(request));
        }
    }
}

/// <summary>
/// Sent to the mediator and answered with a GetUsersPipelineResponse, which Handle returns
/// directly. Roles is required. The nullable paging and ordering values are passed through exactly
/// as the caller gave them.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class GetUsersQueryRequest : IRequest<GetUsersPipelineResponse>
{
    public int? StartIndex { get; init; }
    public int? Count { get; init; }
    public string? SearchTerm { get; init; }
    public OrderType? OrderType { get; init; }
    public OrderBy? OrderBy { get; init; }
    public required List<UserRole> Roles { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class GetUsersPipelineRequest : IRequest<GetUsersPipelineResponse>
{
    /// <summary>
    /// Selects the role filter in Handle and is the only required member.
    /// </summary>
    internal required UsersQueryType Type { get; init; }
    internal int? StartIndex { get; init; }
    internal int? Count { get; init; }
    internal string? SearchTerm { get; init; }
    internal OrderType? OrderType { get; init; }
    internal OrderBy? OrderBy { get; init; }
    /// <summary>
    /// Read only by the GetAllWithRole kind; the other kinds ignore it.
    /// </summary>
    internal UserRole? FilterRole { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class GetUsersPipelineResponse : HandlerResponse
{
    internal IEnumerable<User>? UserEntries { get; init; }
    internal long TotalCount { get; init; }
}
