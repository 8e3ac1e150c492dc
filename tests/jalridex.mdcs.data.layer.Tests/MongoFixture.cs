/*
 * Starts an in-process Mongo server on a free loopback port and shares one MongoDatabase connected
 * to it across the MongoFixture collection.
 */
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace jalridex.mdcs.data.layer.Tests;

public sealed class MongoFixture
{
    public MongoDatabase Database { get; }

    public MongoFixture()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _ = Task.Run(() => MongoServer.Program.Main([port.ToString()]));
        Database = new MongoDatabase($"mongodb://127.0.0.1:{port}");
        // Pings up to 50 times at 100 ms intervals (about 5 s) and carries on even if no ping ever
        // succeeds.
        for (var i = 0; i < 50 && !Database.Ping().GetAwaiter().GetResult(); i++)
            Thread.Sleep(100);
    }
}

[CollectionDefinition(nameof(MongoFixture))]
public sealed class MongoCollection : ICollectionFixture<MongoFixture>;
