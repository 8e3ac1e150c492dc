/*
 * Writes exactly one SMTP audit entry per call, chosen from the update outcome and the enabled
 * flag before and after. A non-success result logs a failed update. Success going from enabled to
 * disabled logs a disable, and success going from disabled to enabled logs an enable. Any other
 * success, with the flag unchanged, logs a plain config update.
 */
using jalridex.mdcs.logging.client;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class SmtpAuditor : AuditorBase, ISmtpAuditor
    {
        private readonly ISmtpLogService _smtpLogService;

        public SmtpAuditor(ISmtpLogService smtpLogService, 
            Models.User currentUser) : base(currentUser)
        {
            _smtpLogService = smtpLogService ?? throw new ArgumentNullException(nameof(smtpLogService));
        }

        public async Task LogSmtp(UpdateSmtpConfigCommandResponse result, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Only Success counts as success. Every other result value falls through to the
            // failed-update entry below.
            if (result.Result == UpdateSmtpConfigCommandResponse.ResultType.Success)
            {
                // New config is disabled. If the old one was disabled too, nothing toggled, and
                // control drops to the generic update entry.
                if (!result.NewSmtpConfig.IsSmtpEnabled)
                {
                    if(result.OldSmtpConfig.IsSmtpEnabled) 
                    { 
                        await _smtpLogService.LogDisableSmtpSuccess(CurrentUser.ToLogDto(), cancellationToken).ConfigureAwait(false);

                        return;
                    }
                }
                else if (!result.OldSmtpConfig.IsSmtpEnabled)
                {
                    // Old config disabled and new enabled: an enable entry.
                    await _smtpLogService.LogEnableSmtpSuccess(CurrentUser.ToLogDto(), cancellationToken).ConfigureAwait(false);

                    return;
                }

                // Reached on success when the enabled flag did not change, whether both on or both
                // off.
                await _smtpLogService.LogUpdateSmtpConfigSuccess(CurrentUser.ToLogDto(), cancellationToken).ConfigureAwait(false);
                return;
            }

            await _smtpLogService.LogUpdateSmtpConfigFailed(CurrentUser.ToLogDto(), cancellationToken).ConfigureAwait(false);
        }
    }
}
