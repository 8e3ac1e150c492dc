/*
 * Checks that the log services publish audit entries on the route the logging service reads. One
 * subscription, opened once per process, hands each received event to the test waiting for its
 * user name. Each test registers a completion source under a GUID-suffixed user name before
 * publishing, so events from other tests or runs are ignored. The last test checks that a
 * cancelled token reaches the caller as an exception.
 */
using System.Collections.Concurrent;
using jalridex.mdcs.api.gateway;
using jalridex.mdcs.logging.client;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Xunit;
using Models = jalridex.mdcs.models;

namespace jalridex.mdcs.logging.client.Tests;

/// <summary>
/// Runs against the local RabbitMQ (RABBITMQ_URI): the services publish on the add_log route that
/// the logging service consumes, and the test reads the entries back from it.
/// </summary>
public class LogServicesTests
{
    private static readonly EventBusFactory Factory = new();
    /// <summary>
    /// Keyed by user name. An event whose user name has no entry here is dropped, so each test
    /// needs a name no other test uses.
    /// </summary>
    private static readonly ConcurrentDictionary<string, TaskCompletionSource<AddLogEvent>> Expected = new();
    /// <summary>
    /// Lazy, so the subscription is created once however many tests run. Each test awaits it before
    /// publishing, which puts the subscriber in place before anything is sent.
    /// </summary>
    private static readonly Lazy<Task> Subscription = new(async () =>
    {
        var bus = await Factory.CreateEventBus(new EventBusConfig());
        await bus.Subscribe<AddLogEvent>(LoggingEvents.GetOptions(LoggingEvents.AddLog), (e, _) =>
        {
            // Events with no entry or no user name fall through. TrySetResult keeps a second
            // delivery for the same name from throwing.
            if (e.LogEntry?.UserName is { } name && Expected.TryGetValue(name, out var received))
                received.TrySetResult(e);
            return Task.CompletedTask;
        });
    });

    private sealed class Tenant : IEventBusTenantProvider
    {
        public string TenantId => "tenant-7";
    }

    private static async Task<AddLogEvent> Published(string userName, Func<Task> publish)
    {
        await Subscription.Value;
        // Registered before publishing, so an event that arrives quickly still finds its
        // completion source. GetOrAdd returns the existing source if the name is already present.
        var received = Expected.GetOrAdd(userName, _ => new TaskCompletionSource<AddLogEvent>());
        await publish();
        // Throws a TimeoutException after 20 seconds when no event with this user name arrives.
        return await received.Task.WaitAsync(TimeSpan.FromSeconds(20));
    }

    [Fact]
    public async Task OlderReportService_PublishesAnEntryTheLoggingServiceStores()
    {
        var user = new Models.User { Id = "u1", UserName = "report-" + Guid.NewGuid().ToString("N") };
        var service = new ReportLogService(Factory, new Tenant());

        var e = await Published(user.UserName, () => service.LogRemoveScan([], Models.ReportLog.ReportLogResult.FailedInvalidListOfIds, user));

        Assert.Equal("tenant-7", e.TenantId);
        Assert.Equal((LogType.ReportRemoved, CategoryType.Reports, AuditLogLevel.Error),
            (e.LogEntry.LogType, e.LogEntry.Category, e.LogEntry.LogAuditLogLevel));
        // Single() also asserts that the template carries exactly one token.
        Assert.Contains("unable to remove scans", e.LogEntry.LogTemplate.Tokens.Single().ToString());
    }

    [Fact]
    public async Task SmtpService_PublishesItsConfigurationEntry()
    {
        var name = "smtp-" + Guid.NewGuid().ToString("N");
        var user = new UserDto { Id = "u2", UserName = name, FullName = "Ann", Email = "a@b.c" };
        var service = new SmtpLogService(Factory, new Tenant());

        var e = await Published(name, () => service.LogUpdateSmtpConfigFailed(user));

        Assert.Equal((LogType.Smtp, CategoryType.Settings, AuditLogLevel.Error),
            (e.LogEntry.LogType, e.LogEntry.Category, e.LogEntry.LogAuditLogLevel));
        Assert.Equal("SMTP configuration could not be {Action} by {User}.", e.LogEntry.LogTemplate.Template);
        Assert.Equal("updated", e.LogEntry.LogTemplate.Tokens[0].ToString());
    }

    [Fact]
    public async Task ProcessLogService_FileCancelledWithACancelledToken_ThrowsToTheCaller()
    {
        var service = new ProcessLogService(Factory, new Tenant());

        await Assert.ThrowsAsync<OperationCanceledException>(() =>
            service.LogFileCancelled("u3", "cancel", new FileDto { Name = "a.txt" }, new CancellationToken(true)));
    }
}
