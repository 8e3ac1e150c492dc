/*
 * MediatR request carrying one imported storage to check against existing storages.
 */
using MediatR;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class ImportNewStoragesRequest : IRequest<ImportNewStoragesResponse>
{
    internal Storage ImportedStorage { get; init; }
}
