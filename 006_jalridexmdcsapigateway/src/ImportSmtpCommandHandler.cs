/*
 * Imports SMTP settings by overwriting the single existing SMTP record. The handler loads the
 * first stored SMTP configuration. When none exists, it logs an error and reports NotFound without
 * writing anything. Otherwise it copies that record's Id onto the imported settings and upserts
 * them, so the import targets the existing record.
 */
using MediatR;
using jalridex.mdcs.data.layer;
using Serilog;

namespace jalridex.mdcs.api.gateway;

internal class ImportSmtpCommandHandler : IRequestHandler<ImportSmtpCommandRequest, ImportSmtpCommandResponse>
{
    private readonly ISmtpProvider _smtpProvider;

    public ImportSmtpCommandHandler(ISmtpProvider smtpProvider)
    {
        _smtpProvider = smtpProvider ?? throw new ArgumentNullException(nameof(smtpProvider));
    }

    public async Task<ImportSmtpCommandResponse> Handle(ImportSmtpCommandRequest request, CancellationToken cancellationToken)
    {
        // The token is checked once here and then passed to both provider calls.
        cancellationToken.ThrowIfCancellationRequested();

        var smtpDb = await _smtpProvider.GetFirst(cancellationToken).ConfigureAwait(false);
        if (smtpDb == null)
        {
            Log.Error("Smtp configuration could not be found");

            return new ImportSmtpCommandResponse { SmtpResult = ImportSmtpCommandResponse.ImportSmtpResult.NotFound };
        }

        // This changes the Smtp object inside the request, so the caller's instance carries the
        // database Id after the call.
        request.Smtp.Id = smtpDb.Id;
        await _smtpProvider.Upsert(request.Smtp, cancellationToken).ConfigureAwait(false);

        return new ImportSmtpCommandResponse { SmtpResult = ImportSmtpCommandResponse.ImportSmtpResult.Success };
    }
}
