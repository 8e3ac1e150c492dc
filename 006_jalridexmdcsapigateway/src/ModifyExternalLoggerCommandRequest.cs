/*
 * MediatR command to change an external logger, carrying its id, enabled flag, type, connection
 * settings and the kind of operation.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

internal sealed class ModifyExternalLoggerCommandRequest : IRequest<ModifyExternalLoggerCommandResponse>
{
    internal string Id { get; init; }
    internal bool IsEnabled { get; init; }
    internal ExternalLoggerTypeDto LoggerType { get; init; }
    internal ExternalLoggerConnectionSettingsDto ConnectionSettings { get; init; }
    internal eventbus.ExternalLoggerOperationType OperationType { get; init; }
}
