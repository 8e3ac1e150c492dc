/*
 * Imports an email notifications configuration by overwriting the one record that already exists
 * rather than inserting a new one. The handler reads the existing record, copies its Id into the
 * incoming config, and then updates storage with it. If no record exists, nothing is written and
 * NotFound is returned.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Serilog;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway
{
    internal class ImportEmailNotificationsConfigCommandHandler : IRequestHandler<ImportEmailNotificationsConfigRequest, ImportEmailNotificationsConfigResponse>
    {
        private readonly IEmailNotificationsProvider _emailNotificationsProvider;

        public ImportEmailNotificationsConfigCommandHandler(IEmailNotificationsProvider emailNotificationsProvider)
        {
            _emailNotificationsProvider = emailNotificationsProvider ?? throw new ArgumentNullException(nameof(emailNotificationsProvider));
        }

        public async Task<ImportEmailNotificationsConfigResponse> Handle(ImportEmailNotificationsConfigRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var existingEmailNotificationsConfig = await _emailNotificationsProvider.GetFirst(cancellationToken).ConfigureAwait(false);
            if (existingEmailNotificationsConfig == null)
            {
                // A missing record is reported as a result code, not an exception, so callers must
                // check NotificationsResult.
                Log.Information("There is no email notifications configuration available!");
                return new ImportEmailNotificationsConfigResponse {NotificationsResult = ImportEmailNotificationsConfigResponse.EmailNotificationsResult.NotFound };
            }

            // Use the same ID as the notifications config that already exists. Since we don't support more than one configuration per Gateway.
            request.EmailNotificationsConfig.Id = existingEmailNotificationsConfig.Id;

            // Because the Id was copied first, Update targets the existing record. The incoming
            // config object itself is modified, so the caller's request now holds the existing Id.
            await _emailNotificationsProvider.Update(request.EmailNotificationsConfig, cancellationToken).ConfigureAwait(false);

            return new ImportEmailNotificationsConfigResponse {NotificationsResult = ImportEmailNotificationsConfigResponse.EmailNotificationsResult.Success };
        }
    }
}
