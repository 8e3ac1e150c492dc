/*
 * MediatR request carrying an email notifications configuration to import.
 */
using MediatR;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class ImportEmailNotificationsConfigRequest : IRequest<ImportEmailNotificationsConfigResponse>
{
    internal EmailNotificationsConfig EmailNotificationsConfig { get; init; }
}
