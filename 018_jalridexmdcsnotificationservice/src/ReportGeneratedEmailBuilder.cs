/*
 * Builds the ReportGenerated email body for a finished scan. It looks up the scan and its storage,
 * condenses the run times and violation counts into one details line, and fills the
 * ReportGenerated template with the scan name, the details and a link to the scan page. A missing
 * scan and a template error both surface as FailedToCreateEmailTemplateException.
 */
using jalridex.mdcs.data.layer;
using jalridex.mdcs.smtp;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using MimeKit;

namespace jalridex.mdcs.notification.service;

internal sealed class ReportGeneratedEmailBuilder : EmailBuilderService
{
    private readonly IScanProvider _scanProvider;
    private readonly IStorageProvider _storageProvider;
    private readonly IFileProvider _fileProvider;
    private readonly IEmailTemplateBuilder _emailTemplateBuilder;

    internal ReportGeneratedEmailBuilder(IScanProvider scanProvider, IStorageProvider storageProvider, IFileProvider fileProvider, IEmailTemplateBuilder emailTemplateBuilder)
    {
        _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
        _emailTemplateBuilder = emailTemplateBuilder ?? throw new ArgumentNullException(nameof(emailTemplateBuilder));
    }

    protected override async Task<MimeEntity> CreateEmailTemplate(EventBusInternalMessage eventBusInternalMessage, string hostName, CancellationToken cancellationToken = default)
    {
        // A direct cast, so a message of any other type throws InvalidCastException rather than
        // the template exception.
        var reportGeneratedEvent = (ReportGeneratedEvent)eventBusInternalMessage;
        var scan = await _scanProvider.GetById(reportGeneratedEvent.ScanId, cancellationToken).ConfigureAwait(false)
                   ?? throw new FailedToCreateEmailTemplateException($"ReportGeneratedEmailBuilder: Failed to find scan with ID {reportGeneratedEvent.ScanId}");
        // The storage lookup is skipped when StorageId is blank.
        var storage = string.IsNullOrWhiteSpace(scan.StorageId) ? null : await _storageProvider.GetById(scan.StorageId, cancellationToken).ConfigureAwait(false);
        var stats = scan.ScanStats;
        // When the storage is unknown the raw StorageId stands in for its name, times use the
        // universal sortable "u" format, and missing ScanStats count as zero, so with no stats the
        // tail reads "malware alerts: 0; PCI DSS: 0, HIPAA: 0, GDPR: 0 compliance violations".
        var details = $"Storage: {storage?.Name ?? scan.StorageId}; started {scan.StartTime:u}, stopped {scan.StopTime:u}; " +
                      $"malware alerts: {stats?.MalwareSecurityAlertsCount ?? 0}; PCI DSS: {stats?.PciDssComplianceViolationsCount ?? 0}, " +
                      $"HIPAA: {stats?.HipaaComplianceViolationsCount ?? 0}, GDPR: {stats?.GdprComplianceViolationsCount ?? 0} compliance violations";
        try
        {
            // The link is hostName followed by /scans/ and the scan id, and only the logo and top
            // image icons are attached.
            return _emailTemplateBuilder.CreateEmailTemplate("ReportGenerated",
                new List<MergeField>
                {
                    MergeFieldFactory.CurrentYear(),
                    MergeFieldFactory.ScanName(scan.Name),
                    MergeFieldFactory.ScanDetails(details),
                    MergeFieldFactory.Link($"{hostName}/scans/{scan.Id}")
                },
                new List<MergeField> { MergeFieldIconFactory.Logo, MergeFieldIconFactory.TopImage });
        }
        catch (Exception e)
        {
            // Only the message text is kept; the inner exception and its stack trace are not
            // passed on.
            throw new FailedToCreateEmailTemplateException(e.Message);
        }
    }
}
