// Stand-in for a MongoDB server, for local runs and tests: aggregation pipeline stages and the
// expressions the driver renders for them ($group accumulators, $cond, comparisons, conversions).
using MongoDB.Bson;

namespace MongoServer;

public static class Pipeline
{
    public static List<BsonDocument> Run(IEnumerable<BsonDocument> input, BsonArray pipeline)
    {
        var docs = input.ToList();
        foreach (var stage in pipeline.Select(s => s.AsBsonDocument.GetElement(0)))
        {
            var arg = stage.Value;
            // Stages beyond these eight, such as $addFields or $lookup, throw 40324 here, while
            // MongoDB runs them.
            docs = stage.Name switch
            {
                "$match" => docs.Where(d => Query.Match(d, arg.AsBsonDocument)).ToList(),
                "$project" => docs.Select(d => Query.Project(d, arg.AsBsonDocument)).ToList(),
                "$sort" => Query.Sort(docs, arg.AsBsonDocument),
                "$skip" => docs.Skip(arg.ToInt32()).ToList(),
                "$limit" => docs.Take(arg.ToInt32()).ToList(),
                "$count" => docs.Count == 0 ? [] : [new BsonDocument(arg.AsString, docs.Count)],
                "$group" => Group(docs, arg.AsBsonDocument),
                "$unwind" => Unwind(docs, arg is BsonDocument u ? u : new BsonDocument("path", arg)),
                _ => throw new MongoError(40324, "Location40324", $"Unrecognized pipeline stage name: '{stage.Name}'")
            };
        }
        return docs;
    }

    private static List<BsonDocument> Unwind(List<BsonDocument> docs, BsonDocument spec)
    {
        var path = spec["path"].AsString.TrimStart('$').Split('.');
        // includeArrayIndex is ignored here, unlike MongoDB, which adds the index field when it is
        // given.
        var keepEmpty = spec.GetValue("preserveNullAndEmptyArrays", false).ToBoolean();
        var result = new List<BsonDocument>();
        foreach (var doc in docs)
        {
            var value = Updater.Get(doc, path);
            if (value is BsonArray { Count: > 0 } array)
                foreach (var element in array)
                {
                    var copy = doc.DeepClone().AsBsonDocument;
                    Updater.Set(copy, path, element);
                    result.Add(copy);
                }
            else if (value is not (null or BsonArray or BsonNull) || keepEmpty)
                result.Add(doc);
        }
        return result;
    }

    private static List<BsonDocument> Group(List<BsonDocument> docs, BsonDocument spec)
    {
        // Groups come out sorted by _id through this comparer, while MongoDB gives no order to
        // $group output.
        var groups = new SortedDictionary<BsonValue, List<BsonDocument>>(Comparer<BsonValue>.Create(Query.Compare));
        foreach (var doc in docs)
        {
            var key = Expr.Eval(spec["_id"], doc) ?? BsonNull.Value;
            if (!groups.TryGetValue(key, out var members))
                groups[key] = members = [];
            members.Add(doc);
        }
        return groups.Select(g =>
        {
            var result = new BsonDocument("_id", g.Key);
            foreach (var field in spec.Where(f => f.Name != "_id"))
            {
                var accumulator = field.Value.AsBsonDocument.GetElement(0);
                result[field.Name] = Accumulate(accumulator.Name, accumulator.Value, g.Value);
            }
            return result;
        }).ToList();
    }

    private static BsonValue Accumulate(string op, BsonValue expression, List<BsonDocument> docs)
    {
        var values = docs.Select(d => Expr.Eval(expression, d)).ToList();
        var present = values.Where(v => v is not (null or BsonNull or BsonUndefined)).Select(v => v!).ToList();
        var numbers = present.Where(v => v.IsNumeric).ToList();
        // Decimal128 values are averaged as doubles in $avg here, while MongoDB returns a
        // Decimal128 average for them.
        return op switch
        {
            "$sum" => numbers.Aggregate((BsonValue)0, (a, b) => Expr.Arithmetic(a, b, "$add")),
            "$avg" => numbers.Count == 0 ? BsonNull.Value : numbers.Average(v => v.ToDouble()),
            "$min" => present.Count == 0 ? BsonNull.Value : present.Aggregate((a, b) => Query.Compare(a, b) <= 0 ? a : b),
            "$max" => present.Count == 0 ? BsonNull.Value : present.Aggregate((a, b) => Query.Compare(a, b) >= 0 ? a : b),
            "$first" => values[0] ?? BsonNull.Value,
            "$last" => values[^1] ?? BsonNull.Value,
            "$push" => new BsonArray(values.Where(v => v != null)),
            "$addToSet" => new BsonArray(present.Aggregate(new List<BsonValue>(), (set, v) =>
            {
                if (!set.Any(x => Query.Compare(x, v) == 0)) set.Add(v);
                return set;
            })),
            "$count" => docs.Count,
            _ => throw new MongoError(15952, "Location15952", $"unknown group operator '{op}'")
        };
    }
}

/// <summary>
/// Of the $$ variables, only ROOT and CURRENT are known here, and others such as $$NOW or $$REMOVE
/// throw 17276, while MongoDB resolves them.
/// </summary>
public static class Expr
{
    // A missing field evaluates to null (C#), which comparisons treat as lower than BSON null.
    public static BsonValue? Eval(BsonValue expression, BsonDocument root) => expression switch
    {
        BsonString { Value: "$$ROOT" or "$$CURRENT" } => root,
        BsonString s when s.Value.StartsWith("$$ROOT.") || s.Value.StartsWith("$$CURRENT.") =>
            Path(root, s.Value[(s.Value.IndexOf('.') + 1)..].Split('.'), 0),
        BsonString s when s.Value.StartsWith("$$") => throw new MongoError(17276, "Location17276", $"Use of undefined variable: {s.Value[2..]}"),
        BsonString s when s.Value.StartsWith('$') => Path(root, s.Value[1..].Split('.'), 0),
        BsonArray a => new BsonArray(a.Select(x => Eval(x, root) ?? BsonNull.Value)),
        BsonDocument d when Query.IsOperatorDoc(d) => Operator(d.GetElement(0).Name, d[0], root),
        BsonDocument d => new BsonDocument(d.Select(e => (e.Name, Value: Eval(e.Value, root)))
            .Where(e => e.Value != null).Select(e => new BsonElement(e.Name, e.Value))),
        _ => expression
    };

    private static BsonValue? Path(BsonValue? value, string[] parts, int i) => i == parts.Length ? value : value switch
    {
        BsonDocument d => Path(d.GetValue(parts[i], null), parts, i + 1),
        BsonArray a => new BsonArray(a.OfType<BsonDocument>().Select(e => Path(e, parts, i)).Where(v => v != null)),
        _ => null
    };

    private static BsonValue? Operator(string op, BsonValue arg, BsonDocument root)
    {
        if (op == "$literal")
            return arg;
        var args = (arg is BsonArray list ? list : [arg]).Select(a => Eval(a, root) ?? BsonUndefined.Value).ToArray();
        int Cmp() => Query.Compare(args[0], args[1]);
        return op switch
        {
            "$eq" => Cmp() == 0,
            "$ne" => Cmp() != 0,
            "$gt" => Cmp() > 0,
            "$gte" => Cmp() >= 0,
            "$lt" => Cmp() < 0,
            "$lte" => Cmp() <= 0,
            "$cmp" => Math.Sign(Cmp()),
            "$and" => args.All(Query.IsTrue),
            "$or" => args.Any(Query.IsTrue),
            "$not" => !Query.IsTrue(args[0]),
            "$cond" => Cond(arg, root),
            "$ifNull" => args.FirstOrDefault(a => a is not (BsonNull or BsonUndefined)) ?? args[^1],
            "$add" or "$multiply" => args.Any(Missing) ? BsonNull.Value : args.Aggregate((a, b) => Arithmetic(a, b, op)),
            "$subtract" or "$divide" => args.Any(Missing) ? BsonNull.Value : Arithmetic(args[0], args[1], op),
            "$sum" => (args is [BsonArray inner] ? inner.ToArray() : args).Where(v => v.IsNumeric)
                .Aggregate((BsonValue)0, (a, b) => Arithmetic(a, b, "$add")),
            "$size" => args[0] is BsonArray array ? array.Count
                : throw new MongoError(17124, "Location17124", $"The argument to $size must be an array. Type was: {args[0].BsonType}"),
            "$toLong" or "$toInt" or "$toDouble" => Missing(args[0]) ? BsonNull.Value : Convert(args[0], op),
            _ => throw new MongoError(168, "InvalidPipelineOperator", $"Unrecognized expression '{op}'")
        };
    }

    private static bool Missing(BsonValue v) => v is BsonNull or BsonUndefined;

    private static BsonValue? Cond(BsonValue arg, BsonDocument root)
    {
        var (test, then, otherwise) = arg is BsonDocument d ? (d["if"], d["then"], d["else"]) : (arg[0], arg[1], arg[2]);
        return Eval(Query.IsTrue(Eval(test, root)) ? then : otherwise, root);
    }

    private static BsonValue Convert(BsonValue v, string op)
    {
        // Strings go through double.Parse, so $toInt of "12.7" gives 12 here, where MongoDB fails
        // the conversion, and an out-of-range value throws OverflowException from the checked
        // casts below rather than a ConversionFailure error.
        var number = v switch
        {
            BsonBoolean b => b.Value ? 1 : 0,
            BsonDateTime t => t.MillisecondsSinceEpoch,
            BsonString s => double.Parse(s.Value, System.Globalization.CultureInfo.InvariantCulture),
            _ when v.IsNumeric => v.ToDouble(),
            _ => throw new MongoError(241, "ConversionFailure", $"Unsupported conversion from {v.BsonType} in {op}")
        };
        return op switch
        {
            "$toLong" => v.IsInt64 ? v : new BsonInt64(checked((long)number)),
            "$toInt" => new BsonInt32(checked((int)number)),
            _ => new BsonDouble(number)
        };
    }

    public static BsonValue Arithmetic(BsonValue a, BsonValue b, string op)
    {
        // Dates are rejected here, while MongoDB's $add and $subtract accept a date with a number.
        if (!a.IsNumeric || !b.IsNumeric)
            throw new MongoError(14, "TypeMismatch", $"{op} only supports numeric types, not {a.BsonType} and {b.BsonType}");
        if (a.IsDecimal128 || b.IsDecimal128)
        {
            decimal x = a.ToDecimal(), y = b.ToDecimal();
            return new BsonDecimal128(op switch { "$add" => x + y, "$subtract" => x - y, "$multiply" => x * y, _ => x / y });
        }
        // Dividing by zero gives Infinity or NaN here, or DivideByZeroException for Decimal128
        // above, where MongoDB fails with an error.
        if (a.IsDouble || b.IsDouble || op == "$divide")
        {
            double x = a.ToDouble(), y = b.ToDouble();
            return op switch { "$add" => x + y, "$subtract" => x - y, "$multiply" => x * y, _ => x / y };
        }
        long l = a.ToInt64(), r = b.ToInt64();
        try
        {
            var result = checked(op switch { "$add" => l + r, "$subtract" => l - r, _ => l * r });
            return a.IsInt32 && b.IsInt32 && result is >= int.MinValue and <= int.MaxValue ? new BsonInt32((int)result) : new BsonInt64(result);
        }
        catch (OverflowException)
        {
            return Arithmetic(a.ToDouble(), b.ToDouble(), op);
        }
    }
}
