// Stand-in for a MongoDB server, for local runs and tests: query filters, BSON ordering, sort and
// projection with MongoDB's rules (dotted paths, array expansion, type brackets).
using System.Text.RegularExpressions;
using MongoDB.Bson;

namespace MongoServer;

public sealed class MatchContext
{
    public int Position = -1;
}

public static class Query
{
    /// <summary>
    /// One process-wide switch covers all string comparison, where MongoDB takes its case rules
    /// from each operation's collation.
    /// </summary>
    public static bool IgnoreCase;
    private static readonly Dictionary<(string, string), Regex> Regexes = [];

    private static int Rank(BsonValue? v) => v?.BsonType switch
    {
        BsonType.MinKey => 0,
        BsonType.Undefined => 1,
        null or BsonType.Null => 2,
        BsonType.Int32 or BsonType.Int64 or BsonType.Double or BsonType.Decimal128 => 3,
        BsonType.String or BsonType.Symbol => 4,
        BsonType.Document => 5,
        BsonType.Array => 6,
        BsonType.Binary => 7,
        BsonType.ObjectId => 8,
        BsonType.Boolean => 9,
        BsonType.DateTime => 10,
        BsonType.Timestamp => 11,
        BsonType.RegularExpression => 12,
        BsonType.MaxKey => 100,
        _ => 13
    };

    public static int Compare(BsonValue? a, BsonValue? b)
    {
        int ra = Rank(a), rb = Rank(b);
        if (ra != rb)
            return ra.CompareTo(rb);
        switch (ra)
        {
            case 3 when a!.BsonType is BsonType.Int32 or BsonType.Int64 && b!.BsonType is BsonType.Int32 or BsonType.Int64:
                return a.ToInt64().CompareTo(b.ToInt64());
            case 3 when a!.IsDecimal128 || b!.IsDecimal128:
                return a.ToDecimal128().CompareTo(b!.ToDecimal128());
            // An Int64 compared with a Double goes through doubles here, so longs beyond 2^53 can
            // compare equal to nearby doubles, where MongoDB compares them exactly.
            case 3:
                return a.ToDouble().CompareTo(b!.ToDouble());
            case 4:
                return string.Compare(Text(a!), Text(b!), IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
            case 5:
                var (da, db) = (a!.AsBsonDocument, b!.AsBsonDocument);
                for (var i = 0; i < Math.Min(da.ElementCount, db.ElementCount); i++)
                {
                    var (ea, eb) = (da.GetElement(i), db.GetElement(i));
                    var c = Rank(ea.Value).CompareTo(Rank(eb.Value));
                    if (c == 0) c = string.CompareOrdinal(ea.Name, eb.Name);
                    if (c == 0) c = Compare(ea.Value, eb.Value);
                    if (c != 0) return c;
                }
                return da.ElementCount.CompareTo(db.ElementCount);
            case 6:
                var (aa, ab) = (a!.AsBsonArray, b!.AsBsonArray);
                for (var i = 0; i < Math.Min(aa.Count, ab.Count); i++)
                    if (Compare(aa[i], ab[i]) is var c and not 0)
                        return c;
                return aa.Count.CompareTo(ab.Count);
            case 7:
                var (ba, bb) = (a!.AsBsonBinaryData, b!.AsBsonBinaryData);
                return ba.Bytes.Length != bb.Bytes.Length ? ba.Bytes.Length.CompareTo(bb.Bytes.Length)
                    : ba.SubType != bb.SubType ? ba.SubType.CompareTo(bb.SubType)
                    : ba.Bytes.AsSpan().SequenceCompareTo(bb.Bytes);
            case 8: return a!.AsObjectId.CompareTo(b!.AsObjectId);
            case 9: return a!.AsBoolean.CompareTo(b!.AsBoolean);
            case 10: return a!.AsBsonDateTime.MillisecondsSinceEpoch.CompareTo(b!.AsBsonDateTime.MillisecondsSinceEpoch);
            case 11: return ((ulong)a!.AsBsonTimestamp.Value).CompareTo((ulong)b!.AsBsonTimestamp.Value);
            case 12 or 13: return string.CompareOrdinal(a!.ToString(), b!.ToString());
            default: return 0;
        }
    }

    private static string Text(BsonValue v) => v.IsString ? v.AsString : v.AsBsonSymbol.Name;

    public static bool Equal(BsonValue? value, BsonValue expected) =>
        expected.IsBsonNull ? value == null || value.IsBsonNull || value.IsBsonUndefined
            : value != null && Rank(value) == Rank(expected) && Compare(value, expected) == 0;

    public static bool IsTrue(BsonValue? v) => v != null && v.BsonType switch
    {
        BsonType.Boolean => v.AsBoolean,
        BsonType.Int32 or BsonType.Int64 or BsonType.Double or BsonType.Decimal128 => v.ToDouble() != 0,
        BsonType.Null or BsonType.Undefined => false,
        _ => true
    };

    public static bool IsOperatorDoc(BsonValue v) =>
        v is BsonDocument d && d.ElementCount > 0 && d.GetElement(0).Name.StartsWith('$');

    // Every value a dotted path reaches, with the index of the first array element passed on the way.
    private static IEnumerable<(BsonValue? Value, int Pos)> Values(BsonValue? current, string[] parts, int i, int pos, bool expandLeaf)
    {
        if (i == parts.Length)
        {
            yield return (current, pos);
            if (expandLeaf && current is BsonArray leaf)
                for (var k = 0; k < leaf.Count; k++)
                    yield return (leaf[k], pos < 0 ? k : pos);
            yield break;
        }
        switch (current)
        {
            case BsonDocument d:
                foreach (var r in Values(d.GetValue(parts[i], null), parts, i + 1, pos, expandLeaf))
                    yield return r;
                break;
            case BsonArray a when int.TryParse(parts[i], out var index):
                if (index >= 0 && index < a.Count)
                    foreach (var r in Values(a[index], parts, i + 1, pos < 0 ? index : pos, expandLeaf))
                        yield return r;
                break;
            case BsonArray a:
                for (var k = 0; k < a.Count; k++)
                    if (a[k] is BsonDocument)
                        foreach (var r in Values(a[k], parts, i, pos < 0 ? k : pos, expandLeaf))
                            yield return r;
                break;
            default:
                yield return (null, pos);
                break;
        }
    }

    public static bool Match(BsonDocument doc, BsonDocument filter, MatchContext? context = null)
    {
        foreach (var e in filter)
        {
            // Top-level names starting with $ other than these, such as $where or $text, are taken
            // as field paths here, where MongoDB runs them or rejects them as unknown operators.
            var ok = e.Name switch
            {
                "$and" => e.Value.AsBsonArray.All(f => Match(doc, f.AsBsonDocument, context)),
                "$or" => e.Value.AsBsonArray.Any(f => Match(doc, f.AsBsonDocument, context)),
                "$nor" => !e.Value.AsBsonArray.Any(f => Match(doc, f.AsBsonDocument)),
                "$expr" => IsTrue(Expr.Eval(e.Value, doc)),
                "$comment" => true,
                _ => MatchField(doc, e.Name, e.Value, context)
            };
            if (!ok)
                return false;
        }
        return true;
    }

    private static bool MatchField(BsonValue doc, string path, BsonValue condition, MatchContext? context)
    {
        if (!IsOperatorDoc(condition))
            return Any(doc, path, v => condition is BsonRegularExpression r ? IsMatch(v, r, null) : Equal(v, condition), context);
        var operators = condition.AsBsonDocument;
        return operators.All(op => op.Name == "$options" || MatchOperator(doc, path, op.Name, op.Value, operators, context));
    }

    /// <summary>
    /// Query operators not listed here, such as $type, $all or $mod, throw BadValue, though MongoDB
    /// supports them.
    /// </summary>
    private static bool MatchOperator(BsonValue doc, string path, string op, BsonValue arg, BsonDocument operators, MatchContext? context) => op switch
    {
        "$eq" => Any(doc, path, v => Equal(v, arg), context),
        "$ne" => !Any(doc, path, v => Equal(v, arg), null),
        "$gt" => Any(doc, path, v => Ordered(v, arg, c => c > 0), context),
        "$gte" => Any(doc, path, v => Ordered(v, arg, c => c >= 0), context),
        "$lt" => Any(doc, path, v => Ordered(v, arg, c => c < 0), context),
        "$lte" => Any(doc, path, v => Ordered(v, arg, c => c <= 0), context),
        "$in" => Any(doc, path, v => In(v, arg.AsBsonArray), context),
        "$nin" => !Any(doc, path, v => In(v, arg.AsBsonArray), null),
        "$exists" => Any(doc, path, v => v != null, null) == IsTrue(arg),
        "$regex" => Any(doc, path, v => IsMatch(v, arg, operators.GetValue("$options", null)), context),
        "$not" => !MatchField(doc, path, arg, null),
        "$elemMatch" => ElemMatch(doc, path, arg.AsBsonDocument, context),
        "$size" => Any(doc, path, v => v is BsonArray a && a.Count == arg.ToInt32(), null, false),
        _ => throw new MongoError(2, "BadValue", $"unknown operator: {op}")
    };

    private static bool Any(BsonValue doc, string path, Func<BsonValue?, bool> test, MatchContext? context, bool expandLeaf = true)
    {
        foreach (var (value, pos) in Values(doc, path.Split('.'), 0, -1, expandLeaf))
        {
            if (!test(value))
                continue;
            if (context is { Position: < 0 })
                context.Position = pos;
            return true;
        }
        return false;
    }

    private static bool ElemMatch(BsonValue doc, string path, BsonDocument condition, MatchContext? context)
    {
        var valueForm = IsOperatorDoc(condition) && condition.GetElement(0).Name is not ("$and" or "$or" or "$nor" or "$expr");
        foreach (var (value, pos) in Values(doc, path.Split('.'), 0, -1, false))
        {
            if (value is not BsonArray array)
                continue;
            for (var k = 0; k < array.Count; k++)
            {
                var hit = valueForm
                    ? MatchField(new BsonDocument("v", array[k]), "v", condition, null)
                    : array[k] is BsonDocument element && Match(element, condition);
                if (!hit)
                    continue;
                if (context is { Position: < 0 })
                    context.Position = pos < 0 ? k : pos;
                return true;
            }
        }
        return false;
    }

    private static bool Ordered(BsonValue? value, BsonValue arg, Func<int, bool> test)
    {
        value ??= BsonNull.Value;
        return Rank(value) == Rank(arg) && test(Compare(value, arg));
    }

    private static bool In(BsonValue? value, BsonArray candidates) =>
        candidates.Any(c => c is BsonRegularExpression r ? IsMatch(value, r, null) : Equal(value, c));

    /// <summary>
    /// Patterns run on the .NET regex engine, whose syntax differs in places from the PCRE syntax
    /// MongoDB uses.
    /// </summary>
    private static bool IsMatch(BsonValue? value, BsonValue pattern, BsonValue? options)
    {
        if (value is not BsonString s)
            return false;
        var (text, flags) = pattern is BsonRegularExpression r ? (r.Pattern, r.Options) : (pattern.AsString, "");
        flags = options?.AsString ?? flags;
        if (!Regexes.TryGetValue((text, flags), out var regex))
        {
            var o = RegexOptions.None;
            foreach (var f in flags)
                o |= f switch
                {
                    'i' => RegexOptions.IgnoreCase, 'm' => RegexOptions.Multiline,
                    's' => RegexOptions.Singleline, 'x' => RegexOptions.IgnorePatternWhitespace, _ => RegexOptions.None
                };
            Regexes[(text, flags)] = regex = new Regex(text, o);
        }
        return regex.IsMatch(s.Value);
    }

    public static bool PullMatches(BsonValue element, BsonValue condition) => condition switch
    {
        BsonDocument d when IsOperatorDoc(d) && d.GetElement(0).Name is not ("$and" or "$or" or "$nor") =>
            MatchField(new BsonDocument("v", element), "v", d, null),
        BsonDocument d => element is BsonDocument e && Match(e, d),
        BsonRegularExpression r => IsMatch(element, r, null),
        _ => Equal(element, condition)
    };

    public static List<BsonDocument> Sort(IEnumerable<BsonDocument> docs, BsonDocument spec)
    {
        // Sort values must convert to a number, so a {$meta: "textScore"} key throws here, while
        // MongoDB sorts by it.
        var keys = spec.Select(e => (Parts: e.Name.Split('.'), Descending: e.Value.ToInt32() < 0)).ToArray();
        var comparer = Comparer<BsonValue[]>.Create((x, y) =>
        {
            for (var i = 0; i < keys.Length; i++)
                if (Compare(x[i], y[i]) is var c and not 0)
                    return keys[i].Descending ? -c : c;
            return 0;
        });
        return docs.Select(d => (Doc: d, Keys: keys.Select(k => SortKey(d, k.Parts, k.Descending)).ToArray()))
            .OrderBy(x => x.Keys, comparer).Select(x => x.Doc).ToList();
    }

    private static BsonValue SortKey(BsonDocument doc, string[] parts, bool descending)
    {
        var values = Values(doc, parts, 0, -1, true).Where(v => v.Value is not BsonArray)
            .Select(v => v.Value ?? BsonNull.Value).ToList();
        if (values.Count == 0)
            return BsonNull.Value;
        return values.Aggregate((a, b) => (Compare(a, b) > 0) == descending ? a : b);
    }

    public static BsonDocument Project(BsonDocument doc, BsonDocument spec)
    {
        static bool IsFlag(BsonValue v) => v.IsBoolean || v.IsNumeric;
        var idSpec = spec.GetValue("_id", null);
        var fields = spec.Where(e => e.Name != "_id").ToList();
        // Mixing included and excluded fields is accepted here, with the excluded ones simply
        // skipped, while MongoDB rejects such a projection unless only _id is excluded.
        var inclusion = fields.Count > 0 ? fields.Any(e => !IsFlag(e.Value) || IsTrue(e.Value)) : idSpec != null && (!IsFlag(idSpec) || IsTrue(idSpec));
        if (!inclusion)
        {
            var copy = doc.DeepClone().AsBsonDocument;
            foreach (var e in spec)
                Exclude(copy, e.Name.Split('.'), 0);
            return copy;
        }
        var result = new BsonDocument();
        if (idSpec == null || (IsFlag(idSpec) && IsTrue(idSpec)))
            Include(doc, result, ["_id"], 0);
        else if (!IsFlag(idSpec) && Expr.Eval(idSpec, doc) is { } id)
            result["_id"] = id;
        // Find-style projection operators are not handled: a {$slice} or {$elemMatch} value is
        // evaluated as an expression and throws 168, and a positional path such as a.$ looks for a
        // field literally named $.
        foreach (var e in fields)
        {
            if (IsFlag(e.Value))
            {
                if (IsTrue(e.Value))
                    Include(doc, result, e.Name.Split('.'), 0);
            }
            else if (Expr.Eval(e.Value, doc) is { } value)
                Updater.Set(result, e.Name.Split('.'), value);
        }
        return result;
    }

    private static void Include(BsonDocument source, BsonDocument target, string[] parts, int i)
    {
        if (!source.TryGetValue(parts[i], out var value))
            return;
        if (i == parts.Length - 1)
        {
            target[parts[i]] = value.DeepClone();
            return;
        }
        switch (value)
        {
            case BsonDocument sub:
                var inner = target.GetValue(parts[i], null) as BsonDocument ?? new BsonDocument();
                Include(sub, inner, parts, i + 1);
                target[parts[i]] = inner;
                break;
            case BsonArray array:
                var elements = array.OfType<BsonDocument>().ToList();
                var projected = target.GetValue(parts[i], null) as BsonArray ?? new BsonArray(elements.Select(_ => new BsonDocument()));
                for (var k = 0; k < elements.Count; k++)
                    Include(elements[k], projected[k].AsBsonDocument, parts, i + 1);
                target[parts[i]] = projected;
                break;
        }
    }

    private static void Exclude(BsonDocument doc, string[] parts, int i)
    {
        if (i == parts.Length - 1)
            doc.Remove(parts[i]);
        else if (doc.GetValue(parts[i], null) is BsonDocument sub)
            Exclude(sub, parts, i + 1);
        else if (doc.GetValue(parts[i], null) is BsonArray array)
            foreach (var element in array.OfType<BsonDocument>())
                Exclude(element, parts, i + 1);
    }
}
