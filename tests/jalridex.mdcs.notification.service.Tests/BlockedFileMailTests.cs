/*
 * Checks that a FilePostProcessed event with a Blocked status leads the notification program to
 * mail the blocked file's owner. StartProgram launches MongoServer on a free port, sets the
 * environment variables and waits for a ping. It then starts a host with the program's services,
 * plus a mocked delivery factory that queues every message into Sent, and waits until
 * file_post_processed_queue has a consumer. The test seeds SMTP settings, notification config, a
 * storage and a file, publishes the event with the OlderBus client, and polls Sent for the file's
 * mail.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdcs.smtp;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Moq;
using RabbitMQ.Client;
using Xunit;
using OlderBus = jalridex.mdcs.eventbus;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.notification.service.Tests;

/// <summary>
/// Runs the program's own wiring against an in-process MongoDB stand-in and the local RabbitMQ (default virtual host,
/// where 019 publishes on bus 009); the mails are taken at the delivery factory instead of an SMTP server.
/// </summary>
public sealed class BlockedFileMailTests
{
    /// <summary>
    /// Static because the program is shared by every test in the process; concurrent because
    /// SendAsync enqueues from pool threads. Tests pick their own mail by the unique file name in
    /// the subject.
    /// </summary>
    private static readonly ConcurrentQueue<EmailMessage> Sent = new();
    // The program runs for the rest of the test process: the bus exits the process when its connection closes.
    private static readonly Lazy<Task> Started = new(StartProgram);

    /// <summary>
    /// Binds port 0, reads the port the OS chose, then releases it for the server started next.
    /// </summary>
    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private static async Task StartProgram()
    {
        var port = FreePort();
        // MongoServer runs in the background and is never awaited; it lives as long as the test
        // process.
        _ = Task.Run(() => MongoServer.Program.Main([port.ToString()]));
        Environment.SetEnvironmentVariable("MONGO_URL", $"mongodb://127.0.0.1:{port}");
        // Sets the pass phrase only when none is set, so a value from the environment is kept.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable)))
            Environment.SetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable, "notification-tests");
        // Pings up to 50 times, 100 ms apart (about 5 s), and carries on even if the server never
        // answers.
        for (var i = 0; i < 50 && !await new MongoDatabase().Ping(); i++) await Task.Delay(100);

        var delivery = new Mock<IMailDeliveryFactory>();
        // Each CreateMailDelivery call returns a new mock whose SendAsync queues the message that
        // call was given.
        delivery.Setup(f => f.CreateMailDelivery(It.IsAny<IManagedAesFactory>(), It.IsAny<Smtp>(), It.IsAny<EmailMessage>()))
            .Returns((IManagedAesFactory _, Smtp _, EmailMessage m) =>
            {
                var d = new Mock<IMailDelivery>();
                d.Setup(x => x.SendAsync(It.IsAny<CancellationToken>())).Returns(() => Task.Run(() => Sent.Enqueue(m)));
                return d.Object;
            });
        var host = new HostBuilder().ConfigureServices((_, services) =>
        {
            Program.ConfigureServices(services);
            // Registered after the program's services, so this factory is the one resolved.
            services.AddSingleton(delivery.Object);
        }).Build();
        await host.StartAsync();

        // The program subscribes once the host has started; the route's queue (as bus 009 declares it) then has a consumer.
        await using var connection = await new ConnectionFactory { HostName = Environment.GetEnvironmentVariable("RABBITMQ_HOST") ?? "localhost" }.CreateConnectionAsync();
        await using var channel = await connection.CreateChannelAsync();
        // Declares with the same arguments (durable, not exclusive, not auto-delete), because
        // RabbitMQ rejects a redeclare with different ones. Polls up to 100 × 300 ms = 30 s until
        // a consumer is attached, and returns either way.
        for (var i = 0; i < 100 && (await channel.QueueDeclareAsync("file_post_processed_queue", true, false, false)).ConsumerCount == 0; i++) await Task.Delay(300);
    }

    [Fact]
    public async Task FilePostProcessed_FromPostActions_MailsTheBlockedFilesOwner()
    {
        // The Lazy runs StartProgram once, and every test awaits that same task.
        await Started.Value;
        var database = new MongoDatabase();
        // SMTP must be enabled for mail to be built, even though delivery never leaves the
        // process.
        await new SmtpProvider(database).Upsert(new Smtp { Host = "127.0.0.1", Port = 25, SenderAddress = "mdss@example.test", IsSmtpEnabled = true });
        // Enables blocked-file mails with the file owner as recipient; the owner's address set
        // below is the expected recipient.
        await new EmailNotificationsProvider(database).Update(new EmailNotificationsConfig
        {
            Id = MongoDB.Bson.ObjectId.GenerateNewId().ToString(),
            BlockedFileNotificationsConfig = new BlockedFileNotificationsConfig { IsEnabled = true, RecipientsType = BlockedFileNotificationsRecipientsType.FileOwner }
        });
        var storage = new AmazonS3Storage { Name = "source", Source = new AmazonS3Source { BucketName = "source" } };
        await new StorageProvider(database).AddStorage(storage);
        var owner = FileOwner.AmazonFileOwner();
        owner.EmailAddress = "owner@example.test";
        // A GUID in the name makes the subject match unique to this run.
        var blocked = new File { Name = $"eicar-{Guid.NewGuid():N}.com", Path = "in/eicar.com", FileOwner = owner };
        await new FileProvider(database, new GenericProviderRetryPolicy()).AddFile(blocked);

        // What 019's PostActionsService publishes for a file it blocked, on bus 009's route.
        using var bus = new OlderBus.EventBusFactory().CreateEventBus(10, Environment.GetEnvironmentVariable("RABBITMQ_HOST") ?? "localhost", 5672);
        // The event carries the file, its source storage and the Blocked status.
        await bus.Publish(new OlderBus.FilePostProcessedEvent { FileId = blocked.Id, SourceStorageId = storage.Id, PostProcessedFileStatus = PostProcessedFileStatus.Blocked },
            OlderBus.Events.GetOptions(OlderBus.Events.Names.FilePostProcessedEvent));

        // Polls Sent every 200 ms for up to 30 s; Single then fails if no mail, or more than one,
        // names the file.
        var deadline = DateTime.UtcNow + TimeSpan.FromSeconds(30);
        while (!Sent.Any(m => m.Subject.Contains(blocked.Name)) && DateTime.UtcNow < deadline) await Task.Delay(200);
        var mail = Assert.Single(Sent, m => m.Subject.Contains(blocked.Name));
        Assert.Equal("owner@example.test", mail.RecipientAddress);
    }
}
