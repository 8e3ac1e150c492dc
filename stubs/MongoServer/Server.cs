// Stand-in for a MongoDB server, for local runs and tests: the commands the MongoDB.Driver 2.x client
// sends (handshake, find/getMore, insert/update/delete, count, aggregate, indexes, collections),
// run against documents kept in memory.
using MongoDB.Bson;

namespace MongoServer;

public sealed class MongoError(int code, string codeName, string message) : Exception(message)
{
    public int Code => code;
    public string CodeName => codeName;
}

internal sealed class Collection
{
    public readonly List<BsonDocument> Docs = [];
    public readonly HashSet<BsonValue> Ids = [];
    public readonly List<BsonDocument> Indexes = [new() { { "v", 2 }, { "key", new BsonDocument("_id", 1) }, { "name", "_id_" } }];
}

internal sealed record Cursor(string Ns, Queue<BsonDocument> Rest);

public sealed class Server
{
    private const int MaxBatchBytes = 16 * 1024 * 1024;
    private readonly Dictionary<string, Dictionary<string, Collection>> _databases = [];
    private readonly Dictionary<long, Cursor> _cursors = [];
    private readonly object _lock = new();
    private long _lastCursorId;

    public BsonDocument Run(BsonDocument command, int connectionId)
    {
        // Every command runs under one lock, so commands from all connections take turns, where a
        // MongoDB server runs them side by side.
        lock (_lock)
        {
            try
            {
                var db = command.GetValue("$db", "admin").AsString;
                // Only the strength of a collation is read, and strength 1 or 2 turns on
                // case-insensitive matching; the locale and other collation options are ignored,
                // unlike MongoDB, which applies them.
                Query.IgnoreCase = CaseInsensitive(command.GetValue("collation", null));
                var result = Execute(command.GetElement(0).Name, command, db, connectionId);
                result["ok"] = 1.0;
                return result;
            }
            catch (Exception e)
            {
                // Any exception that is not a MongoError comes back as code 2, BadValue, whatever
                // its cause.
                var error = e as MongoError ?? new MongoError(2, "BadValue", e.Message);
                if (e is not MongoError)
                    Console.Error.WriteLine($"{command.GetElement(0).Name}: {e}");
                return new BsonDocument { { "ok", 0.0 }, { "errmsg", error.Message }, { "code", error.Code }, { "codeName", error.CodeName } };
            }
        }
    }

    private BsonDocument Execute(string name, BsonDocument command, string db, int connectionId)
    {
        switch (name)
        {
            // The handshake always describes one writable primary with fixed limits and wire
            // versions, whatever a MongoDB deployment would report.
            case "hello" or "isMaster" or "ismaster":
                return new BsonDocument
                {
                    { "helloOk", true }, { "ismaster", true }, { "isWritablePrimary", true },
                    { "maxBsonObjectSize", 16 * 1024 * 1024 }, { "maxMessageSizeBytes", 48000000 },
                    { "maxWriteBatchSize", 100000 }, { "localTime", DateTime.UtcNow },
                    { "logicalSessionTimeoutMinutes", 30 }, { "connectionId", connectionId },
                    { "minWireVersion", 0 }, { "maxWireVersion", 17 }, { "readOnly", false }
                };
            case "buildInfo" or "buildinfo":
                return new BsonDocument { { "version", "6.0.0" }, { "versionArray", new BsonArray { 6, 0, 0, 0 } }, { "maxBsonObjectSize", 16 * 1024 * 1024 } };
            // Transactions are not kept apart: writes made inside one are applied at once, and
            // abortTransaction answers ok without undoing them, unlike MongoDB, which discards
            // them.
            case "ping" or "endSessions" or "refreshSessions" or "abortTransaction" or "commitTransaction":
                return [];
            case "getLastError":
                return new BsonDocument { { "n", 0 }, { "err", BsonNull.Value } };
            case "find":
                return Find(command, db);
            case "getMore":
                return GetMore(command);
            case "killCursors":
                // Every id sent is reported as killed, even one with no open cursor, where MongoDB
                // lists such ids under cursorsNotFound.
                var ids = command["cursors"].AsBsonArray;
                foreach (var id in ids)
                    _cursors.Remove(id.ToInt64());
                return new BsonDocument { { "cursorsKilled", ids }, { "cursorsNotFound", new BsonArray() }, { "cursorsAlive", new BsonArray() }, { "cursorsUnknown", new BsonArray() } };
            case "insert":
                return Insert(command, db);
            case "update":
                return Update(command, db);
            case "delete":
                return Delete(command, db);
            case "count":
                var counted = Filter(Lookup(db, command["count"].AsString), command.GetValue("query", null)).Skip(command.GetValue("skip", 0).ToInt32());
                var limit = Math.Abs(command.GetValue("limit", 0).ToInt32());
                return new BsonDocument("n", (limit > 0 ? counted.Take(limit) : counted).Count());
            case "aggregate":
                // An aggregate on a whole database, with a non-string value, runs its pipeline
                // over no documents here.
                var source = command["aggregate"] is BsonString collectionName ? Lookup(db, collectionName.Value) : null;
                var output = Pipeline.Run(source?.Docs ?? [], command["pipeline"].AsBsonArray);
                var cursorOptions = command.GetValue("cursor", new BsonDocument()).AsBsonDocument;
                return Reply($"{db}.{command["aggregate"]}", output, BatchSize(cursorOptions, 101), false);
            case "createIndexes":
                return CreateIndexes(command, db);
            case "listIndexes":
                var indexed = Lookup(db, command["listIndexes"].AsString) ?? throw NamespaceNotFound(db, command["listIndexes"].AsString);
                return Reply($"{db}.{command["listIndexes"]}", indexed.Indexes.Select(i => i.DeepClone().AsBsonDocument), 101, false);
            case "dropIndexes":
                return DropIndexes(command, db);
            case "listCollections":
                var nameOnly = command.GetValue("nameOnly", false).ToBoolean();
                var infos = Collections(db).Select(c => nameOnly
                    ? new BsonDocument { { "name", c.Key }, { "type", "collection" } }
                    : new BsonDocument { { "name", c.Key }, { "type", "collection" }, { "options", new BsonDocument() }, { "info", new BsonDocument("readOnly", false) }, { "idIndex", c.Value.Indexes[0] } });
                return Reply($"{db}.$cmd.listCollections", Filter(infos, command.GetValue("filter", null)), 101, false);
            case "listDatabases":
                // Sizes are always 0 and empty is always false here, where MongoDB reports the
                // sizes it holds.
                var databases = _databases.Where(d => d.Value.Count > 0)
                    .Select(d => new BsonDocument { { "name", d.Key }, { "sizeOnDisk", 0L }, { "empty", false } });
                return new BsonDocument { { "databases", new BsonArray(Filter(databases, command.GetValue("filter", null))) }, { "totalSize", 0L } };
            case "create":
                // Options of create, such as capped or validator, are ignored here, and the
                // collection is always a plain one, unlike MongoDB, which applies them.
                var created = command["create"].AsString;
                if (Lookup(db, created) != null)
                    throw new MongoError(48, "NamespaceExists", $"Collection {db}.{created} already exists.");
                Collections(db)[created] = new Collection();
                return [];
            case "drop":
                var dropped = Lookup(db, command["drop"].AsString);
                Collections(db).Remove(command["drop"].AsString);
                return dropped == null ? [] : new BsonDocument { { "ns", $"{db}.{command["drop"]}" }, { "nIndexesWas", dropped.Indexes.Count } };
            case "dropDatabase":
                _databases.Remove(db);
                return new BsonDocument("dropped", db);
            default:
                throw new MongoError(59, "CommandNotFound", $"no such command: '{name}'");
        }
    }

    private BsonDocument Find(BsonDocument command, string db)
    {
        var collection = command["find"].AsString;
        IEnumerable<BsonDocument> docs = Filter(Lookup(db, collection), command.GetValue("filter", null));
        if (command.GetValue("sort", null) is BsonDocument sort && sort.ElementCount > 0)
            docs = Query.Sort(docs, sort);
        docs = docs.Skip(command.GetValue("skip", 0).ToInt32());
        var limit = command.GetValue("limit", 0).ToInt32();
        if (limit != 0)
            docs = docs.Take(Math.Abs(limit));
        if (command.GetValue("projection", null) is BsonDocument projection && projection.ElementCount > 0)
            docs = docs.Select(d => Query.Project(d, projection));
        var singleBatch = limit < 0 || command.GetValue("singleBatch", false).ToBoolean();
        return Reply($"{db}.{collection}", docs, BatchSize(command, 101), singleBatch);
    }

    private BsonDocument GetMore(BsonDocument command)
    {
        var id = command["getMore"].ToInt64();
        if (!_cursors.TryGetValue(id, out var cursor))
            throw new MongoError(43, "CursorNotFound", $"cursor id {id} not found");
        var batch = NextBatch(cursor.Rest, BatchSize(command, int.MaxValue));
        if (cursor.Rest.Count == 0)
            _cursors.Remove(id);
        return CursorDocument(cursor.Ns, cursor.Rest.Count == 0 ? 0 : id, "nextBatch", batch);
    }

    private BsonDocument Reply(string ns, IEnumerable<BsonDocument> docs, int batchSize, bool singleBatch)
    {
        var rest = new Queue<BsonDocument>(docs);
        var batch = NextBatch(rest, batchSize);
        var id = 0L;
        // Cursors stay open until they are drained or killed; unlike MongoDB, this stub never
        // times out idle cursors.
        if (rest.Count > 0 && !singleBatch)
            _cursors[id = ++_lastCursorId] = new Cursor(ns, rest);
        return CursorDocument(ns, id, "firstBatch", batch);
    }

    private static BsonArray NextBatch(Queue<BsonDocument> rest, int batchSize)
    {
        var batch = new BsonArray();
        for (var bytes = 0; rest.Count > 0 && batch.Count < batchSize && bytes < MaxBatchBytes;)
        {
            var doc = rest.Dequeue();
            bytes += doc.ToBson().Length;
            batch.Add(doc);
        }
        return batch;
    }

    private static BsonDocument CursorDocument(string ns, long id, string field, BsonArray batch) =>
        new("cursor", new BsonDocument { { field, batch }, { "id", id }, { "ns", ns } });

    private static int BatchSize(BsonDocument options, int fallback) =>
        options.TryGetValue("batchSize", out var size) ? size.ToInt32() : fallback;

    private BsonDocument Insert(BsonDocument command, string db)
    {
        var collection = Collection(db, command["insert"].AsString);
        var n = 0;
        var errors = Statements(command, "documents", (doc, _) =>
        {
            if (!doc.Contains("_id"))
                doc.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
            Add(collection, doc, $"{db}.{command["insert"]}");
            n++;
        });
        return WriteResult(n, errors);
    }

    private BsonDocument Update(BsonDocument command, string db)
    {
        var ns = $"{db}.{command["update"]}";
        var collection = Collection(db, command["update"].AsString);
        int n = 0, modified = 0;
        var upserted = new BsonArray();
        var errors = Statements(command, "updates", (statement, index) =>
        {
            Query.IgnoreCase = CaseInsensitive(statement.GetValue("collation", null));
            var query = statement["q"].AsBsonDocument;
            // An update given as a pipeline, an array in u, is refused here, though MongoDB
            // accepts it.
            if (statement["u"] is not BsonDocument update)
                throw new MongoError(2, "BadValue", "pipeline updates are not supported");
            var multi = statement.GetValue("multi", false).ToBoolean();
            var matched = false;
            for (var i = 0; i < collection.Docs.Count; i++)
            {
                var context = new MatchContext();
                var current = collection.Docs[i];
                if (!Query.Match(current, query, context))
                    continue;
                matched = true;
                n++;
                var changed = Updater.Apply(current, update, context.Position, false);
                if (!changed.Equals(current))
                {
                    CheckUnique(collection, changed, current, ns);
                    collection.Docs[i] = changed;
                    modified++;
                }
                if (!multi)
                    break;
            }
            if (matched || !statement.GetValue("upsert", false).ToBoolean())
                return;
            var inserted = Updater.Upsert(query, update);
            Add(collection, inserted, ns);
            upserted.Add(new BsonDocument { { "index", index }, { "_id", inserted["_id"] } });
            n++;
        });
        var result = WriteResult(n, errors);
        result["nModified"] = modified;
        if (upserted.Count > 0)
            result["upserted"] = upserted;
        return result;
    }

    private BsonDocument Delete(BsonDocument command, string db)
    {
        var collection = Lookup(db, command["delete"].AsString);
        var n = 0;
        var errors = Statements(command, "deletes", (statement, _) =>
        {
            Query.IgnoreCase = CaseInsensitive(statement.GetValue("collation", null));
            if (collection == null)
                return;
            var query = statement["q"].AsBsonDocument;
            var one = statement.GetValue("limit", 0).ToInt32() == 1;
            for (var i = 0; i < collection.Docs.Count; i++)
            {
                if (!Query.Match(collection.Docs[i], query))
                    continue;
                collection.Ids.Remove(collection.Docs[i]["_id"]);
                collection.Docs.RemoveAt(i--);
                n++;
                if (one)
                    break;
            }
        });
        return WriteResult(n, errors);
    }

    private static BsonArray Statements(BsonDocument command, string field, Action<BsonDocument, int> run)
    {
        var errors = new BsonArray();
        var statements = command[field].AsBsonArray;
        for (var i = 0; i < statements.Count; i++)
        {
            try
            {
                run(statements[i].AsBsonDocument, i);
            }
            catch (MongoError e)
            {
                errors.Add(new BsonDocument { { "index", i }, { "code", e.Code }, { "errmsg", e.Message } });
                if (command.GetValue("ordered", true).ToBoolean())
                    break;
            }
        }
        return errors;
    }

    private static BsonDocument WriteResult(int n, BsonArray errors)
    {
        var result = new BsonDocument("n", n);
        if (errors.Count > 0)
            result["writeErrors"] = errors;
        return result;
    }

    private static void Add(Collection collection, BsonDocument doc, string ns)
    {
        CheckUnique(collection, doc, null, ns);
        collection.Docs.Add(doc);
        collection.Ids.Add(doc["_id"]);
    }

    private static void CheckUnique(Collection collection, BsonDocument doc, BsonDocument? replacing, string ns)
    {
        if (replacing == null && collection.Ids.Contains(doc["_id"]))
            throw DuplicateKey(ns, "_id_", new BsonDocument("_id", doc["_id"]));
        // Only the unique option of an index is honoured. Sparse and partialFilterExpression are
        // ignored, so two documents that both lack the key each get a null key and clash, unlike
        // MongoDB, where a sparse unique index skips them.
        foreach (var index in collection.Indexes.Where(i => i.GetValue("unique", false).ToBoolean()))
        {
            var key = IndexKey(index, doc);
            if (collection.Docs.Any(other => !ReferenceEquals(other, replacing) && Query.Compare(IndexKey(index, other), key) == 0))
                throw DuplicateKey(ns, index["name"].AsString, key);
        }
    }

    private static BsonDocument IndexKey(BsonDocument index, BsonDocument doc) =>
        new(index["key"].AsBsonDocument.Select(k => new BsonElement(k.Name, Updater.Get(doc, k.Name.Split('.')) ?? BsonNull.Value)));

    private static MongoError DuplicateKey(string ns, string index, BsonDocument key) =>
        new(11000, "DuplicateKey", $"E11000 duplicate key error collection: {ns} index: {index} dup key: {key}");

    private BsonDocument CreateIndexes(BsonDocument command, string db)
    {
        var name = command["createIndexes"].AsString;
        var createdCollection = Lookup(db, name) == null;
        var collection = Collection(db, name);
        var before = collection.Indexes.Count;
        foreach (var spec in command["indexes"].AsBsonArray.Select(s => s.AsBsonDocument))
        {
            var existing = collection.Indexes.FirstOrDefault(i => i["name"] == spec["name"]);
            if (existing != null)
            {
                if (!existing["key"].Equals(spec["key"]))
                    throw new MongoError(86, "IndexKeySpecsConflict", $"An existing index has the same name as the requested index: {existing}");
                continue;
            }
            // Options other than unique, such as expireAfterSeconds, are stored but have no
            // effect. No TTL deletion ever happens, and indexes never change how a query runs.
            var index = new BsonDocument("v", 2).AddRange(spec.Where(e => e.Name != "v"));
            if (index.GetValue("unique", false).ToBoolean()
                && collection.Docs.GroupBy(d => IndexKey(index, d).ToJson()).FirstOrDefault(g => g.Count() > 1) is { } duplicate)
                throw DuplicateKey($"{db}.{name}", index["name"].AsString, IndexKey(index, duplicate.First()));
            collection.Indexes.Add(index);
        }
        return new BsonDocument { { "createdCollectionAutomatically", createdCollection }, { "numIndexesBefore", before }, { "numIndexesAfter", collection.Indexes.Count } };
    }

    private BsonDocument DropIndexes(BsonDocument command, string db)
    {
        var name = command["dropIndexes"].AsString;
        var collection = Lookup(db, name) ?? throw NamespaceNotFound(db, name);
        var before = collection.Indexes.Count;
        var target = command["index"];
        // Naming the _id_ index, or passing an array of index names, ends in IndexNotFound here.
        // MongoDB refuses the first with a different error and accepts the second.
        if (target == "*")
            collection.Indexes.RemoveRange(1, collection.Indexes.Count - 1);
        else if (collection.Indexes.FindIndex(i => i["name"] == target || i["key"].Equals(target)) is var at and > 0)
            collection.Indexes.RemoveAt(at);
        else
            throw new MongoError(27, "IndexNotFound", $"index not found with name [{target}]");
        return new BsonDocument("nIndexesWas", before);
    }

    private static IEnumerable<BsonDocument> Filter(IEnumerable<BsonDocument> docs, BsonValue? filter) =>
        filter is BsonDocument f && f.ElementCount > 0 ? docs.Where(d => Query.Match(d, f)) : docs;

    private static IEnumerable<BsonDocument> Filter(Collection? collection, BsonValue? filter) =>
        Filter(collection?.Docs ?? [], filter).ToList();

    private static bool CaseInsensitive(BsonValue? collation) =>
        collation is BsonDocument c && c.GetValue("strength", 3).ToInt32() <= 2;

    private static MongoError NamespaceNotFound(string db, string name) => new(26, "NamespaceNotFound", $"ns does not exist: {db}.{name}");

    private Dictionary<string, Collection> Collections(string db) =>
        _databases.TryGetValue(db, out var collections) ? collections : _databases[db] = [];

    private Collection? Lookup(string db, string name) =>
        _databases.TryGetValue(db, out var collections) && collections.TryGetValue(name, out var c) ? c : null;

    private Collection Collection(string db, string name) =>
        Lookup(db, name) ?? (Collections(db)[name] = new Collection());
}
