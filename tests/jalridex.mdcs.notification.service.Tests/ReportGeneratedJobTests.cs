/*
 * Checks the ReportGenerated handler built by EventHandlerFactory with mocked providers. Scan s1
 * belongs to user u1, report notifications are enabled for the owner only, and every delivery
 * passes its message to a send delegate chosen by the test. One test collects the messages, and
 * the other makes sending throw to see the failure reported in the result.
 */
using Xunit;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdcs.notification.service;
using jalridex.mdcs.smtp;
using jalridex.mdss.eventbus;
using Moq;

namespace jalridex.mdcs.notification.service.Tests;

public class ReportGeneratedJobTests
{
    /// <summary>
    /// xUnit creates a new class instance per test, so each test starts with an empty list.
    /// </summary>
    private readonly List<EmailMessage> _sent = new();

    /// <summary>
    /// The send delegate decides what every delivery does when SendAsync is called.
    /// </summary>
    private IEventHandlerService CreateHandler(Func<EmailMessage, Task> send)
    {
        var scan = new Scan { Id = "s1", Name = "nightly", UserId = "u1" };
        var scans = new Mock<IScanProvider>();
        // Only id s1 and user u1 are set up; other ids get Moq's default null.
        scans.Setup(p => p.GetById("s1", It.IsAny<CancellationToken>())).ReturnsAsync(scan);
        var users = new Mock<IUserProvider>();
        users.Setup(p => p.GetById("u1", It.IsAny<CancellationToken>())).ReturnsAsync(new User { Id = "u1", Email = "owner@example.test" });
        var config = new Mock<IEmailNotificationsProvider>();
        config.Setup(p => p.GetFirst(It.IsAny<CancellationToken>())).ReturnsAsync(new EmailNotificationsConfig
        {
            GeneratedReportNotificationsConfig = new GeneratedReportNotificationsConfig { IsEnabled = true, RecipientsType = GeneratedReportNotificationsRecipientsType.OwnerOnly }
        });
        var delivery = new Mock<IMailDeliveryFactory>();
        delivery.Setup(f => f.CreateMailDelivery(It.IsAny<IManagedAesFactory>(), It.IsAny<Smtp>(), It.IsAny<EmailMessage>()))
            .Returns((IManagedAesFactory _, Smtp _, EmailMessage m) =>
            {
                var d = new Mock<IMailDelivery>();
                // send runs only when the handler calls SendAsync, so a throwing delegate fails at
                // that point.
                d.Setup(x => x.SendAsync(It.IsAny<CancellationToken>())).Returns(() => send(m));
                return d.Object;
            });
        // Real email builders over the mocks, so the subject is built from the scan's name.
        var builders = new EmailBuilderFactory(scans.Object, Mock.Of<IStorageProvider>(), Mock.Of<IFileProvider>(), users.Object, new EmailTemplateBuilder());
        return new EventHandlerFactory(scans.Object, users.Object, Mock.Of<IFileProvider>(), delivery.Object, Mock.Of<IManagedAesFactory>(),
                config.Object, new EmailDetailsFactory(users.Object, builders))
            .CreateEventHandlerService(EmailNotificationType.ReportGenerated);
    }

    private static ReportGeneratedEvent Event() => new() { TenantId = "t", ScanId = "s1" };

    [Fact]
    public async Task ReportGenerated_MailsTheScanOwner()
    {
        var handler = CreateHandler(m => { _sent.Add(m); return Task.CompletedTask; });

        var result = await handler.ProcessEvent(Event(), new Smtp { SenderAddress = "mdss@example.test" });

        var mail = Assert.Single(_sent);
        Assert.Equal("owner@example.test", mail.RecipientAddress);
        Assert.Contains("nightly", mail.Subject);
        Assert.Empty(result.FailedToSendEmailAddresses);
        Assert.Equal("nightly", result.ScanName);
    }

    [Fact]
    public async Task ReportGenerated_FailedDeliveryIsReported()
    {
        // The delegate throws when SendAsync is invoked; the handler is expected to record the
        // address instead of throwing.
        var handler = CreateHandler(_ => throw new IOException("connection refused"));

        var result = await handler.ProcessEvent(Event(), new Smtp { SenderAddress = "mdss@example.test" });

        // The owner's address is the only entry in the failed list.
        Assert.Equal(new[] { "owner@example.test" }, result.FailedToSendEmailAddresses);
    }
}
