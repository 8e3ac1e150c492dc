// Stand-in for a MongoDB server, for local runs and tests: update operators, replacement documents,
// positional paths ($ and $[]) and the document an upsert inserts.
using MongoDB.Bson;

namespace MongoServer;

public static class Updater
{
    public static BsonDocument Apply(BsonDocument original, BsonDocument update, int position, bool inserting)
    {
        if (!Query.IsOperatorDoc(update))
            return Replace(original, update);
        var doc = original.DeepClone().AsBsonDocument;
        // Operators are applied one after another in the order given, so two operators on the same
        // path both take effect, where MongoDB rejects such an update as conflicting.
        foreach (var op in update)
            foreach (var field in op.Value.AsBsonDocument)
                foreach (var path in Expand(doc, field.Name.Split('.'), position).ToList())
                    ApplyOne(doc, op.Name, path, field.Value, inserting);
        if (original.TryGetValue("_id", out var id) && (!doc.TryGetValue("_id", out var newId) || Query.Compare(id, newId) != 0))
            throw ImmutableId();
        return doc;
    }

    public static BsonDocument Upsert(BsonDocument query, BsonDocument update)
    {
        var seed = new BsonDocument();
        Seed(query, seed);
        var doc = Query.IsOperatorDoc(update)
            ? Apply(seed, update, -1, true)
            : Replace(seed.TryGetValue("_id", out var id) ? new BsonDocument("_id", id) : [], update);
        if (doc.TryGetValue("_id", out var docId))
            doc.Remove("_id");
        doc.InsertAt(0, new BsonElement("_id", docId ?? ObjectId.GenerateNewId()));
        return doc;
    }

    private static void Seed(BsonDocument query, BsonDocument seed)
    {
        foreach (var e in query)
        {
            if (e.Name == "$and")
                foreach (var part in e.Value.AsBsonArray)
                    Seed(part.AsBsonDocument, seed);
            if (e.Name.StartsWith('$'))
                continue;
            var value = e.Value is BsonDocument { ElementCount: 1 } d && d.GetElement(0).Name == "$eq" ? d[0] : e.Value;
            if (!Query.IsOperatorDoc(value) && value is not BsonRegularExpression)
                Set(seed, e.Name.Split('.'), value.DeepClone());
        }
    }

    private static BsonDocument Replace(BsonDocument original, BsonDocument replacement)
    {
        var doc = new BsonDocument();
        var hasId = original.TryGetValue("_id", out var id);
        if (hasId)
            doc["_id"] = id;
        foreach (var e in replacement)
        {
            if (e.Name.StartsWith('$'))
                throw new MongoError(2, "BadValue", $"The dollar ($) prefixed field '{e.Name}' is not allowed in a replacement document");
            if (e.Name == "_id" && hasId && Query.Compare(id, e.Value) != 0)
                throw ImmutableId();
            doc[e.Name] = e.Value.DeepClone();
        }
        return doc;
    }

    private static MongoError ImmutableId() =>
        new(66, "ImmutableField", "Performing an update on the path '_id' would modify the immutable field '_id'");

    private static IEnumerable<string[]> Expand(BsonDocument doc, string[] parts, int position)
    {
        var i = Array.FindIndex(parts, p => p.StartsWith('$'));
        if (i < 0)
        {
            yield return parts;
            yield break;
        }
        if (parts[i] is not ("$" or "$[]"))
            throw new MongoError(2, "BadValue", $"unsupported path component '{parts[i]}' (array filters are not supported)");
        if (parts[i] == "$" && position < 0)
            throw new MongoError(2, "BadValue", "The positional operator did not find the match needed from the query.");
        var indexes = parts[i] == "$" ? [position]
            : Get(doc, parts[..i]) is BsonArray array ? Enumerable.Range(0, array.Count) : [];
        foreach (var index in indexes)
        {
            var concrete = (string[])parts.Clone();
            concrete[i] = index.ToString();
            foreach (var path in Expand(doc, concrete, parts[i] == "$" ? -1 : position))
                yield return path;
        }
    }

    private static void ApplyOne(BsonDocument doc, string op, string[] path, BsonValue arg, bool inserting)
    {
        switch (op)
        {
            case "$set":
                Set(doc, path, arg.DeepClone());
                break;
            case "$setOnInsert":
                if (inserting)
                    Set(doc, path, arg.DeepClone());
                break;
            case "$unset":
                Unset(doc, path);
                break;
            case "$inc" or "$mul":
                var current = Get(doc, path);
                if (!arg.IsNumeric || current is { IsNumeric: false })
                    throw new MongoError(14, "TypeMismatch", $"Cannot apply {op} to field '{string.Join('.', path)}' with value {current} and argument {arg}");
                Set(doc, path, Expr.Arithmetic(current ?? (op == "$inc" ? 0 : Expr.Arithmetic(arg, 0, "$multiply")), arg, op == "$inc" ? "$add" : "$multiply"));
                break;
            case "$min" or "$max":
                var existing = Get(doc, path);
                if (existing == null || Query.Compare(arg, existing) * (op == "$min" ? 1 : -1) < 0)
                    Set(doc, path, arg.DeepClone());
                break;
            case "$currentDate":
                Set(doc, path, arg is BsonDocument type && type.GetValue("$type", "date") == "timestamp"
                    ? new BsonTimestamp((int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 1)
                    : new BsonDateTime(DateTime.UtcNow));
                break;
            case "$push" or "$addToSet":
                var array = ArrayAt(doc, path, true)!;
                // Only $each is read; $slice, $sort and $position are ignored, unlike MongoDB,
                // which applies them to $push.
                var items = arg is BsonDocument each && each.Contains("$each") ? each["$each"].AsBsonArray : [arg];
                foreach (var item in items)
                    if (op == "$push" || !array.Any(x => Query.Compare(x, item) == 0))
                        array.Add(item.DeepClone());
                break;
            case "$pull" or "$pullAll":
                if (ArrayAt(doc, path, false) is { } list)
                    Set(doc, path, new BsonArray(list.Where(x => op == "$pull"
                        ? !Query.PullMatches(x, arg)
                        : !arg.AsBsonArray.Any(y => Query.Compare(x, y) == 0))));
                break;
            case "$pop":
                if (ArrayAt(doc, path, false) is { Count: > 0 } popped)
                    popped.RemoveAt(arg.ToInt32() < 0 ? 0 : popped.Count - 1);
                break;
            case "$rename":
                if (Get(doc, path) is { } moved)
                {
                    Unset(doc, path);
                    Set(doc, arg.AsString.Split('.'), moved);
                }
                break;
            default:
                throw new MongoError(9, "FailedToParse", $"Unknown modifier: {op}");
        }
    }

    private static BsonArray? ArrayAt(BsonDocument doc, string[] path, bool create)
    {
        switch (Get(doc, path))
        {
            case BsonArray array:
                return array;
            case null when create:
                var created = new BsonArray();
                Set(doc, path, created);
                return created;
            case null:
                return null;
            case var other:
                throw new MongoError(2, "BadValue", $"The field '{string.Join('.', path)}' must be an array but is of type {other.BsonType}");
        }
    }

    public static BsonValue? Get(BsonValue? current, IEnumerable<string> path)
    {
        foreach (var part in path)
            current = current switch
            {
                BsonDocument d => d.GetValue(part, null),
                BsonArray a when int.TryParse(part, out var k) && k >= 0 && k < a.Count => a[k],
                _ => null
            };
        return current;
    }

    public static void Set(BsonDocument doc, string[] path, BsonValue value)
    {
        BsonValue container = doc;
        for (var i = 0; i < path.Length - 1; i++)
        {
            var next = Get(container, [path[i]]);
            if (next == null)
                Put(container, path[i], next = new BsonDocument());
            else if (next is not (BsonDocument or BsonArray))
                throw new MongoError(28, "PathNotViable", $"Cannot create field '{path[i + 1]}' in element {{{path[i]}: {next}}}");
            container = next;
        }
        Put(container, path[^1], value);
    }

    private static void Put(BsonValue container, string name, BsonValue value)
    {
        if (container is BsonDocument d)
            d[name] = value;
        else if (int.TryParse(name, out var k) && k >= 0)
        {
            var array = container.AsBsonArray;
            while (array.Count <= k)
                array.Add(BsonNull.Value);
            array[k] = value;
        }
        else
            throw new MongoError(28, "PathNotViable", $"Cannot create field '{name}' in an array");
    }

    private static void Unset(BsonDocument doc, string[] path)
    {
        switch (Get(doc, path[..^1]))
        {
            case BsonDocument d:
                d.Remove(path[^1]);
                break;
            case BsonArray a when int.TryParse(path[^1], out var k) && k >= 0 && k < a.Count:
                a[k] = BsonNull.Value;
                break;
        }
    }
}
