/*
 * Logs configuration export and import. Flags record whether SMTP and license settings were
 * included; the import log also takes the import command's response.
 */
using System.Threading.Tasks;
using System.Threading;

namespace jalridex.mdcs.api.gateway
{
    public interface IImportExportAuditor
    {
        Task LogExportConfig(bool exportSmtp, bool exportLicense, CancellationToken cancellationToken = default);

        Task LogImportConfig(ImportSettingsCommandResponse importSettingsCommandResponse, bool importSmtp,
            bool importLicense, CancellationToken cancellationToken = default);
    }
}
