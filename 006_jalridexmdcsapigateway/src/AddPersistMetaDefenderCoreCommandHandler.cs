/*
 * Persists the MetaDefender Core server carried by a MediatR request through the Core provider,
 * then turns the provider's boolean outcome into a response. The response helper is built from the
 * factory with the request's core and pool, and the outcome decides which result type it produces.
 * False gives FailedMetaDefenderCoreError and true gives Success.
 */
using MediatR;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Defines a handler for adding a MetaDefender Core server to the database.
/// </summary>
public sealed class AddPersistMetaDefenderCoreCommandHandler : IRequestHandler<AddPersistMetaDefenderCoreCommandRequest, AddPersistMetaDefenderCoreCommandResponse>
{
    /// <summary>
    /// Performs the actual write and reports success as a bool rather than by throwing.
    /// </summary>
    private readonly IMetaDefenderCoreProvider _metaDefenderCoreProvider;
    /// <summary>
    /// Creates the helper whose GetResult builds the response for a given result type.
    /// </summary>
    private readonly IMetaDefenderCoreCommandResponseHelpersFactory _metaDefenderCoreServerDtoHelpersFactory;

    /// <summary>
    /// Initialize a new instance of <see cref="AddPersistMetaDefenderCoreCommandHandler"/> class.
    /// </summary>
    /// <param name="metaDefenderCoreProvider"><see cref="IMetaDefenderCoreProvider"/></param>
    /// <param name="metaDefenderCoreServerDtoHelpersFactory"><see cref="IMetaDefenderCoreCommandResponseHelpersFactory"/></param>
    public AddPersistMetaDefenderCoreCommandHandler(
        IMetaDefenderCoreProvider metaDefenderCoreProvider,
        IMetaDefenderCoreCommandResponseHelpersFactory metaDefenderCoreServerDtoHelpersFactory)
    {
        _metaDefenderCoreProvider = metaDefenderCoreProvider ?? throw new ArgumentNullException(nameof(metaDefenderCoreProvider));
        _metaDefenderCoreServerDtoHelpersFactory = metaDefenderCoreServerDtoHelpersFactory ?? throw new ArgumentNullException(nameof(metaDefenderCoreServerDtoHelpersFactory));
    }

    /// <inheritdoc cref="IRequestHandler{TRequest, TResponse}.Handle" />
    public async Task<AddPersistMetaDefenderCoreCommandResponse> Handle(AddPersistMetaDefenderCoreCommandRequest request, CancellationToken cancellationToken = default)
    {
        // Checked before the write, so a request that is already cancelled never reaches the
        // provider.
        cancellationToken.ThrowIfCancellationRequested();

        // There is no catch here, so any exception thrown by Add reaches the caller instead of
        // being turned into an error result.
        var addResult = await _metaDefenderCoreProvider.Add(request.MetaDefenderCore, cancellationToken).ConfigureAwait(false);

        if (!addResult)
        {
            // Both branches build the helper from the same core and pool. Only the result type
            // passed to GetResult differs.
            return _metaDefenderCoreServerDtoHelpersFactory.CreateAddPersistMetaDefenderCoreCommandResponse(request.MetaDefenderCore, request.CorePool)
                .GetResult(AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.FailedMetaDefenderCoreError);
        }

        return _metaDefenderCoreServerDtoHelpersFactory.CreateAddPersistMetaDefenderCoreCommandResponse(request.MetaDefenderCore, request.CorePool)
                .GetResult(AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.Success);
    }
}
