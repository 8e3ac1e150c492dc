/*
 * MediatR request that carries the raw JSON text of an uploaded configuration for validation.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

internal sealed class ImportConfigValidateCommandRequest : IRequest<ImportConfigValidateCommandResponse>
{
    internal string JsonConfiguration { get; init; }
}
