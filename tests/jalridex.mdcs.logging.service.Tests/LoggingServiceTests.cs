/*
 * Exercises the logging service end to end through the event bus and the services built by
 * ProgramFixture. Entries are published on the bus or written directly, then read back through the
 * retrieve RPC or the logs manager. They are also deleted by date and forwarded to a UDP syslog
 * listener, and the telemetry configuration is requested at start. Each test tags its entry with a
 * fresh GUID marker and searches for that text, so tests sharing one database and bus see only
 * their own rows. Waits poll against a 60-second token, which throws from Task.Delay when time
 * runs out.
 */
using Xunit;
using System.Net;
using System.Net.Sockets;
using System.Text;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using jalridex.optel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace jalridex.mdcs.logging.service.Tests;

/// <summary>
/// xUnit creates one ProgramFixture for the whole class, so every test here shares a single program
/// instance, bus and database.
/// </summary>
public sealed class LoggingServiceTests(ProgramFixture fixture) : IClassFixture<ProgramFixture>
{
    /// <summary>
    /// Upper bound for every poll and UDP receive; when it expires, the delay or receive throws and
    /// the test fails.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);

    /// <summary>
    /// The marker is the single token for {Marker}, so the rendered message contains it and a text
    /// search finds it. Tests that write through ILoggerService use only LogEntry.
    /// </summary>
    private static AddLogEvent NewLogEvent(string marker) => new()
    {
        TenantId = string.Empty,
        LogEntry = new LogMessageDto
        {
            LogAuditLogLevel = AuditLogLevel.Info,
            UserId = "u1",
            UserName = "tester",
            TimeStamp = DateTime.UtcNow,
            LogTemplate = new LogTemplate { Template = "Audit test {Marker}", Tokens = [marker] }
        }
    };

    /// <summary>
    /// Returns a filter whose search text is the given marker; the log level filter can then be
    /// added on top.
    /// </summary>
    private static AuditLogFilter SearchFilter(string text)
    {
        var filter = new AuditLogFilter();
        filter.AddSearchTextFilter(text);
        return filter;
    }

    /// <summary>
    /// Sends one RPC with the options LoggingEvents.GetOptions gives for eventName and awaits the
    /// typed reply.
    /// </summary>
    private Task<TResponse> Rpc<TRequest, TResponse>(TRequest request, string eventName)
        where TRequest : EventBusInternalMessage where TResponse : RpcResponse, new() =>
        fixture.Bus.PublishRpc<TRequest, TResponse>(request, LoggingEvents.GetOptions(eventName));

    /// <summary>
    /// Repeats the retrieve RPC for the first 10 entries until TotalCount is above zero and returns
    /// that first non-empty reply. It does not check the exact count, so callers assert that
    /// themselves.
    /// </summary>
    private async Task<RetrieveLogsRpcResponse> WaitForLogs(AuditLogFilter filter)
    {
        using var timeout = new CancellationTokenSource(Wait);
        while (true)
        {
            var response = await Rpc<RetrieveLogsRpcEvent, RetrieveLogsRpcResponse>(
                new RetrieveLogsRpcEvent { TenantId = string.Empty, StartIndex = 0, Count = 10, AuditLogFilter = filter }, LoggingEvents.RetrieveLogs);
            if (response.TotalCount > 0)
                return response;
            // Polls every 500 ms; after Wait, the cancelled token makes Task.Delay throw instead
            // of looping forever.
            await Task.Delay(500, timeout.Token);
        }
    }

    /// <summary>
    /// Reads the count straight from ILogsManagerService, bypassing the bus, in a scope that is
    /// disposed once the query returns.
    /// </summary>
    private async Task<long> CountLogs(string text)
    {
        using var scope = fixture.Services.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<ILogsManagerService>().GetTotalCount(SearchFilter(text));
    }

    [Fact]
    public async Task AddLogEvent_IsWrittenToTheLogsTable()
    {
        var marker = Guid.NewGuid().ToString("N");
        // AddLog is published without a reply and the service writes it asynchronously, so the row
        // is only awaited below.
        await fixture.Bus.Publish(NewLogEvent(marker), LoggingEvents.GetOptions(LoggingEvents.AddLog));

        using var timeout = new CancellationTokenSource(Wait);
        // Polls the database count until the marker's row exists; Single below then also proves
        // that no second row was written.
        while (await CountLogs(marker) == 0)
            await Task.Delay(500, timeout.Token);

        using var scope = fixture.Services.CreateScope();
        var row = (await scope.ServiceProvider.GetRequiredService<ILogsManagerService>().GetLogs(0, 10, SearchFilter(marker))).Single();
        Assert.Contains(marker, row.RenderedMessage);
        Assert.Equal("tester", row.Properties.UserName);
        // The stored Id must not contain a double quote character.
        Assert.DoesNotContain("\"", row.Id);
    }

    [Fact]
    public async Task RetrieveLogsRpc_ReturnsTheEntriesMatchingItsFilter()
    {
        var marker = Guid.NewGuid().ToString("N");
        // Writes through ILoggerService directly, so this test depends only on the retrieve RPC
        // and not on the AddLog subscription.
        using (var scope = fixture.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<ILoggerService>().Log(NewLogEvent(marker).LogEntry!);

        var filter = SearchFilter(marker);
        // The level filter takes the enum's integer value as a string, for example the number of
        // AuditLogLevel.Info written as decimal text.
        filter.AddLogLevelFilter(((int)AuditLogLevel.Info).ToString());
        var response = await WaitForLogs(filter);

        var entry = Assert.Single(response.Entries);
        Assert.Contains(marker, entry.RenderedMessage);
        Assert.Equal(AuditLogLevel.Info, entry.Level);

        // Same marker with the Error level must match nothing, which shows the level filter
        // narrows the result rather than being ignored.
        var otherLevel = SearchFilter(marker);
        otherLevel.AddLogLevelFilter(((int)AuditLogLevel.Error).ToString());
        Assert.Equal(0, (await Rpc<RetrieveLogsRpcEvent, RetrieveLogsRpcResponse>(
            new RetrieveLogsRpcEvent { TenantId = string.Empty, Count = 10, AuditLogFilter = otherLevel }, LoggingEvents.RetrieveLogs)).TotalCount);
    }

    [Fact]
    public async Task CleanupLogsRpc_DeletesEntriesPastRetention()
    {
        var old = Guid.NewGuid().ToString("N");
        // ExecuteSqlRawAsync treats {0}, {1} and {2} as parameters, so the JSON literal's braces
        // are doubled and reach the database as '{}'. {1}, dated 400 days ago, fills Timestamp,
        // LastUpdated and CreatedAt.
        using (var scope = fixture.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<LoggingDbContext>().Database.ExecuteSqlRawAsync(
                """
                INSERT INTO logs ("Id", "Timestamp", "Level", "Properties", "RenderedMessage", "LastUpdated", "CreatedAt")
                VALUES ({0}, {1}, 2, '{{}}'::jsonb, {2}, {1}, {1})
                """, Guid.NewGuid().ToString(), DateTime.UtcNow.AddDays(-400), "old entry " + old);
        var recent = Guid.NewGuid().ToString("N");
        using (var scope = fixture.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<ILoggerService>().Log(NewLogEvent(recent).LogEntry!);
        // Waits until the recent row is visible so that the count of 1 after cleanup cannot fail
        // from write timing.
        await WaitForLogs(SearchFilter(recent));

        // Cutoff is 365 days back. The row dated -400 days is older and must go; the row logged
        // just now is newer and must stay.
        var response = await Rpc<CleanupLogsRpcEvent, RpcResponse>(
            new CleanupLogsRpcEvent { TenantId = string.Empty, DeleteOlderThanDate = DateTime.UtcNow.AddDays(-365) }, LoggingEvents.CleanupLogs);

        Assert.Equal(RpcResponse.ResultType.Success, response.Result);
        Assert.Equal(0, await CountLogs(old));
        Assert.Equal(1, await CountLogs(recent));
    }

    [Fact]
    public async Task UdpSyslogLogger_AddedAndEnabled_ReceivesTheNextEntry()
    {
        // Port 0 lets the OS choose a free loopback port, which is read back on the next line and
        // given to the logger.
        using var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var port = ((IPEndPoint)listener.Client.LocalEndPoint!).Port;
        var add = await Rpc<ModifyExternalLoggerRpcEvent, ModifyExternalLoggerRpcResponse>(new ModifyExternalLoggerRpcEvent
        {
            TenantId = string.Empty,
            OperationType = ExternalLoggerOperationType.Add,
            Config = new ExternalLoggerConfigRpcMessage
            {
                LoggerType = ExternalLoggerType.UdpSyslog,
                ConnectionSettings = new SyslogUdpConnectionSettingsRpcMessage
                    { ServerAddress = "127.0.0.1", Port = port, Facility = SyslogFacility.Local0, Format = SyslogOutputFormat.RFC5424 }
            }
        }, LoggingEvents.ModifyExternalLogger);
        Assert.Equal(ModifyExternalLoggerRpcResponse.ResultType.Success, add.Result);
        var id = add.Config!.Id!;
        try
        {
            // Adding the logger sends a test frame first. It is consumed here so that the later
            // Receive calls get the log entries rather than this frame.
            Assert.Contains("Testing connection", await Receive(listener));

            // Adding does not enable the logger in this flow; a separate UpdateStatus call with
            // the Id and IsEnabled turns it on.
            var enable = await Rpc<ModifyExternalLoggerRpcEvent, ModifyExternalLoggerRpcResponse>(new ModifyExternalLoggerRpcEvent
            {
                TenantId = string.Empty,
                OperationType = ExternalLoggerOperationType.UpdateStatus,
                Config = new ExternalLoggerConfigRpcMessage { Id = id, IsEnabled = true, LoggerType = ExternalLoggerType.UdpSyslog }
            }, LoggingEvents.ModifyExternalLogger);
            Assert.Equal(ModifyExternalLoggerRpcResponse.ResultType.Success, enable.Result);

            var stored = await Rpc<GetExternalLoggerRpcEvent, GetExternalLoggerRpcResponse>(
                new GetExternalLoggerRpcEvent { TenantId = string.Empty, ExternalLoggerId = id }, LoggingEvents.GetExternalLogger);
            Assert.True(stored.ExternalLogger!.IsEnabled);
            // Checks that the stored settings come back as the UDP syslog type with the same port.
            Assert.Equal(port, Assert.IsType<SyslogUdpConnectionSettingsRpcMessage>(stored.ExternalLogger.ConnectionSettings).Port);

            var marker = Guid.NewGuid().ToString("N");
            await fixture.Bus.Publish(NewLogEvent(marker), LoggingEvents.GetOptions(LoggingEvents.AddLog));
            var frame = await Receive(listener);
            // In RFC 5424 a frame begins with <PRI>VERSION, where PRI is facility × 8 + severity.
            // With Local0 (16) that makes 134 = 16 × 8 + 6, severity 6 being informational,
            // followed by version 1.
            Assert.StartsWith("<134>1 ", frame);
            Assert.Contains(marker, frame);

            // A restarted service rebuilds the logger from the loggers cached in Redis.
            SerilogLoggerCache.ClearAll();
            // After the in-memory logger cache is cleared, the next entry must still reach the
            // listener, so the logger has to be rebuilt.
            marker = Guid.NewGuid().ToString("N");
            await fixture.Bus.Publish(NewLogEvent(marker), LoggingEvents.GetOptions(LoggingEvents.AddLog));
            Assert.Contains(marker, await Receive(listener));
        }
        finally
        {
            // Deletes the logger even when an assertion failed, so it does not keep sending to a
            // port whose listener has been disposed.
            await Rpc<ModifyExternalLoggerRpcEvent, ModifyExternalLoggerRpcResponse>(new ModifyExternalLoggerRpcEvent
            {
                TenantId = string.Empty,
                OperationType = ExternalLoggerOperationType.Delete,
                Config = new ExternalLoggerConfigRpcMessage { Id = id, LoggerType = ExternalLoggerType.UdpSyslog }
            }, LoggingEvents.ModifyExternalLogger);
        }
    }

    /// <summary>
    /// Awaits one datagram and decodes it as UTF-8; the token makes the receive throw once Wait has
    /// passed.
    /// </summary>
    private static async Task<string> Receive(UdpClient listener)
    {
        using var timeout = new CancellationTokenSource(Wait);
        var datagram = await listener.ReceiveAsync(timeout.Token);
        return Encoding.UTF8.GetString(datagram.Buffer);
    }

    [Fact]
    public async Task DeletingAnUnknownLogger_IsNotFound()
    {
        // A fresh GUID that was never added, so the delete has nothing to find.
        var response = await Rpc<ModifyExternalLoggerRpcEvent, ModifyExternalLoggerRpcResponse>(new ModifyExternalLoggerRpcEvent
        {
            TenantId = string.Empty,
            OperationType = ExternalLoggerOperationType.Delete,
            Config = new ExternalLoggerConfigRpcMessage { Id = Guid.NewGuid().ToString(), LoggerType = ExternalLoggerType.UdpSyslog }
        }, LoggingEvents.ModifyExternalLogger);

        Assert.Equal(ModifyExternalLoggerRpcResponse.ResultType.FailedNotFound, response.Result);
    }

    [Fact]
    public async Task KafkaLogger_WhoseBrokerCannotBeReached_IsRejected()
    {
        // Adding a logger tests its connection first; the broker at port 1 on loopback must fail
        // that test.
        var response = await Rpc<ModifyExternalLoggerRpcEvent, ModifyExternalLoggerRpcResponse>(new ModifyExternalLoggerRpcEvent
        {
            TenantId = string.Empty,
            OperationType = ExternalLoggerOperationType.Add,
            Config = new ExternalLoggerConfigRpcMessage
            {
                LoggerType = ExternalLoggerType.Kafka,
                ConnectionSettings = new KafkaConnectionSettingsRpcMessage
                    { ServerAddressWithPortList = "127.0.0.1:1", Topic = "audit", Configuration = "{\"SecurityProtocol\":\"PLAINTEXT\"}" }
            }
        }, LoggingEvents.ModifyExternalLogger);

        Assert.Equal(ModifyExternalLoggerRpcResponse.ResultType.FailedToTestConfiguration, response.Result);
        var all = await Rpc<RetrieveExternalLoggersRpcEvent, RetrieveExternalLoggersRpcResponse>(
            new RetrieveExternalLoggersRpcEvent { TenantId = string.Empty }, LoggingEvents.RetrieveExternalLoggers);
        // Checks that no Kafka logger at all is stored, so the rejected one was not saved.
        Assert.DoesNotContain(all.Entries, e => e.LoggerType == ExternalLoggerType.Kafka);
    }

    [Fact]
    public async Task Telemetry_ConfigAskedForAtStart_IsApplied()
    {
        var config = new TelemetryConfig { IsEnabled = true, AutoInstrumentation = false, OptelCollectors = [] };
        // The test itself answers GetTelemetryConfig on the bus, so OnStarted receives this
        // config.
        await fixture.Bus.SubscribeRpc<GetTelemetryConfigRpcEvent, GetTelemetryConfigRpcResponse>(Events.GetOptions(Events.GetTelemetryConfig),
            (_, _) => Task.FromResult(new GetTelemetryConfigRpcResponse { TelemetryConfig = config }));
        // Sets the JobDispatcherListening flag in the shared hash cache before OnStarted runs; it
        // expires absolutely after one minute.
        await fixture.Services.GetRequiredService<ICacheServiceFactory>().CreateHashService()
            .Set("JobDispatcherListening", true, new CacheOptions { ExpirationType = ExpirationType.Absolute, ExpirationTimeSpan = TimeSpan.FromMinutes(1) });

        await fixture.Services.GetRequiredService<ILoggingTelemetryService>().OnStarted(new CancellationTokenSource(Wait).Token);

        // Applied completes when RecordingTelemetryManager.Reconfigure is called; WaitAsync throws
        // TimeoutException after Wait.
        var applied = await fixture.Telemetry.Applied.Task.WaitAsync(Wait);
        Assert.True(applied.IsEnabled);
        Assert.Empty(applied.OptelCollectors);
    }
}
