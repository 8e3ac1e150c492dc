/*
 * MediatR request carrying imported SMTP settings; the handler sets their Id before saving.
 */
using MediatR;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class ImportSmtpCommandRequest : IRequest<ImportSmtpCommandResponse>
{
    internal Smtp Smtp { get; set; }
}
