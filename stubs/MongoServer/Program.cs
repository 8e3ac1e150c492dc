// Stand-in for a MongoDB server, for local runs and tests: listens on 127.0.0.1, speaks the wire
// protocol the MongoDB.Driver 2.x client uses (OP_QUERY handshake, OP_MSG) and keeps documents in memory.
using System.Net;
using System.Net.Sockets;
using System.Text;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoServer;

public static class Program
{
    private const int OpReply = 1, OpQuery = 2004, OpMsg = 2013;
    private static int _requestId;

    public static async Task Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0])
            : int.TryParse(Environment.GetEnvironmentVariable("MONGO_PORT"), out var p) ? p : 27017;
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"MongoServer listening on 127.0.0.1:{port}");
        var server = new Server();
        var connectionId = 0;
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            var id = Interlocked.Increment(ref connectionId);
            _ = Task.Run(() => Serve(client, server, id));
        }
    }

    private static async Task Serve(TcpClient client, Server server, int connectionId)
    {
        using var _ = client;
        client.NoDelay = true;
        var stream = client.GetStream();
        var header = new byte[16];
        try
        {
            while (true)
            {
                await stream.ReadExactlyAsync(header);
                var length = BitConverter.ToInt32(header, 0);
                var requestId = BitConverter.ToInt32(header, 4);
                var opCode = BitConverter.ToInt32(header, 12);
                var body = new byte[length - 16];
                await stream.ReadExactlyAsync(body);
                // OP_COMPRESSED and any other opcode end the connection here, while MongoDB
                // accepts compressed messages once compression is negotiated.
                byte[]? reply = opCode switch
                {
                    OpMsg => HandleMsg(body, requestId, server, connectionId),
                    OpQuery => HandleQuery(body, requestId, server, connectionId),
                    _ => throw new InvalidDataException($"unsupported opcode {opCode}")
                };
                if (reply != null)
                    await stream.WriteAsync(reply);
            }
        }
        catch (Exception e) when (e is EndOfStreamException or IOException or SocketException or ObjectDisposedException)
        {
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"connection {connectionId}: {e.Message}");
        }
    }

    private static byte[]? HandleMsg(byte[] body, int requestId, Server server, int connectionId)
    {
        var flags = BitConverter.ToUInt32(body, 0);
        // A trailing checksum is skipped without being checked, where a MongoDB server verifies
        // it.
        var end = body.Length - ((flags & 1) != 0 ? 4 : 0);
        BsonDocument? command = null;
        var sequences = new List<(string, BsonArray)>();
        for (var pos = 4; pos < end;)
        {
            var kind = body[pos++];
            if (kind == 0)
            {
                command = ReadDocument(body, ref pos);
                continue;
            }
            var sectionEnd = pos + BitConverter.ToInt32(body, pos);
            pos += 4;
            var nameEnd = Array.IndexOf(body, (byte)0, pos);
            var name = Encoding.UTF8.GetString(body, pos, nameEnd - pos);
            pos = nameEnd + 1;
            var docs = new BsonArray();
            while (pos < sectionEnd)
                docs.Add(ReadDocument(body, ref pos));
            sequences.Add((name, docs));
        }
        if (command == null)
            throw new InvalidDataException("OP_MSG without a body section");
        foreach (var (name, docs) in sequences)
            command[name] = docs;
        var response = server.Run(command, connectionId);
        if ((flags & 2) != 0)
            return null;
        var bytes = response.ToBson();
        var message = new MemoryStream();
        WriteHeader(message, 16 + 4 + 1 + bytes.Length, requestId, OpMsg);
        message.Write(BitConverter.GetBytes(0u));
        message.WriteByte(0);
        message.Write(bytes);
        return message.ToArray();
    }

    private static byte[] HandleQuery(byte[] body, int requestId, Server server, int connectionId)
    {
        // The collection name and the skip and return counts are passed over, so every OP_QUERY
        // runs as a command, whatever collection it names.
        var pos = Array.IndexOf(body, (byte)0, 4) + 1 + 8;
        var query = ReadDocument(body, ref pos);
        if (query.TryGetValue("$query", out var inner))
            query = inner.AsBsonDocument;
        var bytes = server.Run(query, connectionId).ToBson();
        var message = new MemoryStream();
        WriteHeader(message, 16 + 20 + bytes.Length, requestId, OpReply);
        message.Write(BitConverter.GetBytes(0));
        message.Write(BitConverter.GetBytes(0L));
        message.Write(BitConverter.GetBytes(0));
        message.Write(BitConverter.GetBytes(1));
        message.Write(bytes);
        return message.ToArray();
    }

    private static BsonDocument ReadDocument(byte[] body, ref int pos)
    {
        var size = BitConverter.ToInt32(body, pos);
        var document = BsonSerializer.Deserialize<BsonDocument>(body.AsSpan(pos, size).ToArray());
        pos += size;
        return document;
    }

    private static void WriteHeader(Stream stream, int length, int responseTo, int opCode)
    {
        stream.Write(BitConverter.GetBytes(length));
        stream.Write(BitConverter.GetBytes(Interlocked.Increment(ref _requestId)));
        stream.Write(BitConverter.GetBytes(responseTo));
        stream.Write(BitConverter.GetBytes(opCode));
    }
}
