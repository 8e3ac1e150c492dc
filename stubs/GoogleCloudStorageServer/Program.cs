// Stands in for Google Cloud Storage, for local runs and tests: the routes the Google.Cloud.Storage.V1 client calls
// to read a bucket (bucket and object metadata, listing with a delimiter in pages, the project's buckets), the OAuth token endpoint its service
// account credential calls, and downloads through V4 signed URLs. Buckets are the folders <root>/<bucket>.
// On first start it writes a service-account key (<root>/../gcs-service-account.json, token_uri pointing here);
// requests must carry a token issued for that key, or a JWT it signed, and signed URLs must verify against it.
// Arguments: [port] [root]; defaults 8011 and ./gcs.
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http.Features;

namespace GoogleCloudStorageServer;

public static class Program
{
    private static readonly ConcurrentDictionary<string, DateTime> Tokens = new();
    private static RSA _key = null!;
    private static string _email = null!;
    private static string _project = null!;
    private static string _root = null!;

    public static void Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0]) : 8011;
        _root = Path.GetFullPath(args.Length > 1 ? args[1] : "gcs");
        Directory.CreateDirectory(_root);
        LoadOrCreateServiceAccount(Path.Combine(Path.GetDirectoryName(_root)!, "gcs-service-account.json"), port);

        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.ClearProviders();
        var app = builder.Build();
        app.MapPost("/token", Token);
        app.Run(Handle);
        app.Run();
    }

    private static void LoadOrCreateServiceAccount(string file, int port)
    {
        if (!File.Exists(file))
        {
            using var rsa = RSA.Create(2048);
            var account = new JsonObject
            {
                ["type"] = "service_account", ["project_id"] = "local", ["private_key_id"] = "local-key",
                ["private_key"] = rsa.ExportPkcs8PrivateKeyPem() + "\n", ["client_email"] = "discovery@local.iam.gserviceaccount.com",
                ["client_id"] = "1", ["token_uri"] = $"http://127.0.0.1:{port}/token"
            };
            File.WriteAllText(file, account.ToJsonString());
        }

        var json = JsonNode.Parse(File.ReadAllText(file))!;
        _email = json["client_email"]!.GetValue<string>();
        _project = json["project_id"]!.GetValue<string>();
        _key = RSA.Create();
        _key.ImportFromPem(json["private_key"]!.GetValue<string>());
    }

    private static async Task Token(HttpContext context)
    {
        var form = await context.Request.ReadFormAsync();
        if (!VerifyJwt(form["assertion"].ToString()))
        {
            context.Response.StatusCode = 400;
            await context.Response.WriteAsJsonAsync(new { error = "invalid_grant", error_description = "Invalid JWT Signature." });
            return;
        }

        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
        Tokens[token] = DateTime.UtcNow.AddHours(1);
        await context.Response.WriteAsJsonAsync(new { access_token = token, expires_in = 3600, token_type = "Bearer" });
    }

    private static bool VerifyJwt(string jwt)
    {
        var parts = jwt.Split('.');
        if (parts.Length != 3)
        {
            return false;
        }

        var claims = JsonNode.Parse(Base64Url(parts[1]))!;
        return claims["iss"]?.GetValue<string>() == _email &&
               claims["exp"]?.GetValue<long>() > DateTimeOffset.UtcNow.ToUnixTimeSeconds() &&
               _key.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), Base64Url(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    }

    private static byte[] Base64Url(string text)
    {
        text = text.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
    }

    private static async Task Handle(HttpContext context)
    {
        var raw = context.Features.Get<IHttpRequestFeature>()!.RawTarget;
        var rawPath = raw.Split('?')[0];
        var segments = rawPath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
        var query = context.Request.Query;
        if (query.ContainsKey("X-Goog-Signature"))
        {
            await SignedDownload(context, raw, segments);
            return;
        }

        var bearer = context.Request.Headers.Authorization.ToString().Replace("Bearer ", "");
        if (!(Tokens.TryGetValue(bearer, out var expiry) && expiry > DateTime.UtcNow) && !VerifyJwt(bearer))
        {
            await Error(context, 401, "Invalid Credentials");
            return;
        }

        // /storage/v1/b?project={project}: the service account's project holds every bucket
        if (segments is ["storage", _, "b"])
        {
            await Buckets(context);
            return;
        }

        // /storage/v1/b/{bucket}[/o[/{object}]]
        if (segments.Length < 4 || segments[0] != "storage" || segments[2] != "b")
        {
            await Error(context, 404, "Not Found");
            return;
        }

        var bucket = segments[3];
        var bucketDir = Path.Combine(_root, bucket);
        if (!Directory.Exists(bucketDir) || bucket.Contains(".."))
        {
            await Error(context, 404, "The specified bucket does not exist.");
            return;
        }

        if (segments.Length == 4)
        {
            await context.Response.WriteAsJsonAsync(new { kind = "storage#bucket", id = bucket, name = bucket });
            return;
        }

        if (segments.Length == 5 && segments[4] == "o")
        {
            await List(context, bucket, bucketDir);
            return;
        }

        var name = string.Join('/', segments.Skip(5));
        var file = new FileInfo(Path.GetFullPath(Path.Combine(bucketDir, name)));
        if (!file.FullName.StartsWith(bucketDir, StringComparison.Ordinal) || !file.Exists)
        {
            await Error(context, 404, "No such object: " + bucket + "/" + name);
            return;
        }

        if (query["alt"] == "media")
        {
            await context.Response.SendFileAsync(file.FullName);
            return;
        }

        await context.Response.WriteAsync(Describe(bucket, name, file).ToJsonString());
    }

    private static async Task List(HttpContext context, string bucket, string bucketDir)
    {
        string prefix = context.Request.Query["prefix"].ToString(), delimiter = context.Request.Query["delimiter"].ToString();
        var names = Directory.EnumerateFiles(bucketDir, "*", SearchOption.AllDirectories)
            .Select(f => Path.GetRelativePath(bucketDir, f).Replace('\\', '/'))
            .Where(n => n.StartsWith(prefix, StringComparison.Ordinal))
            .Order(StringComparer.Ordinal).ToList();
        // Objects and prefixes in name order; a page holds at most maxResults of them and, when more follow, the
        // last name it holds as nextPageToken (the next page starts after it).
        var entries = new SortedDictionary<string, bool>(StringComparer.Ordinal);
        foreach (var n in names)
        {
            var cut = delimiter == "" ? -1 : n.IndexOf(delimiter, prefix.Length, StringComparison.Ordinal);
            entries[cut >= 0 ? n[..(cut + delimiter.Length)] : n] = cut >= 0;
        }

        var pageToken = context.Request.Query["pageToken"].ToString();
        var maxResults = int.TryParse(context.Request.Query["maxResults"], out var max) && max > 0 ? max : 1000;
        var after = entries.Where(e => string.CompareOrdinal(e.Key, pageToken) > 0).ToList();
        var page = after.Take(maxResults).ToList();
        var result = new JsonObject
        {
            ["kind"] = "storage#objects",
            ["items"] = new JsonArray(page.Where(e => !e.Value).Select(e => (JsonNode)Describe(bucket, e.Key, new FileInfo(Path.Combine(bucketDir, e.Key)))).ToArray()),
            ["prefixes"] = new JsonArray(page.Where(e => e.Value).Select(e => (JsonNode)e.Key!).ToArray())
        };
        if (after.Count > page.Count)
        {
            result["nextPageToken"] = page[^1].Key;
        }

        await context.Response.WriteAsync(result.ToJsonString());
    }

    private static async Task Buckets(HttpContext context)
    {
        if (context.Request.Query["project"] != _project)
        {
            await Error(context, 404, "Unknown project id: " + context.Request.Query["project"]);
            return;
        }

        await context.Response.WriteAsync(new JsonObject
        {
            ["kind"] = "storage#buckets",
            ["items"] = new JsonArray(Directory.EnumerateDirectories(_root).Select(Path.GetFileName).Order(StringComparer.Ordinal)
                .Select(b => (JsonNode)new JsonObject { ["kind"] = "storage#bucket", ["id"] = b, ["name"] = b }).ToArray())
        }.ToJsonString());
    }

    private static JsonObject Describe(string bucket, string name, FileInfo file)
    {
        var md5 = Convert.ToBase64String(MD5.HashData(File.ReadAllBytes(file.FullName)));
        return new JsonObject
        {
            ["kind"] = "storage#object", ["id"] = $"{bucket}/{name}/{file.LastWriteTimeUtc.Ticks}", ["name"] = name, ["bucket"] = bucket,
            ["generation"] = file.LastWriteTimeUtc.Ticks.ToString(CultureInfo.InvariantCulture),
            ["size"] = file.Length.ToString(CultureInfo.InvariantCulture), ["md5Hash"] = md5, ["etag"] = md5,
            ["contentType"] = "application/octet-stream",
            ["timeCreated"] = file.CreationTimeUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture),
            ["updated"] = file.LastWriteTimeUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture)
        };
    }

    private static async Task SignedDownload(HttpContext context, string raw, string[] segments)
    {
        var q = context.Request.Query;
        var path = raw.Split('?')[0];
        var canonicalQuery = string.Join('&', raw.Split('?', 2)[1].Split('&').Where(p => !p.StartsWith("X-Goog-Signature=", StringComparison.Ordinal)));
        var canonicalRequest = $"GET\n{path}\n{canonicalQuery}\nhost:{context.Request.Host}\n\nhost\nUNSIGNED-PAYLOAD";
        var scope = q["X-Goog-Credential"].ToString();
        var toSign = $"GOOG4-RSA-SHA256\n{q["X-Goog-Date"]}\n{scope[(scope.IndexOf('/') + 1)..]}\n{Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(canonicalRequest)))}";
        var signed = DateTime.ParseExact(q["X-Goog-Date"].ToString(), "yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        if (!scope.StartsWith(_email + "/", StringComparison.Ordinal) ||
            signed.AddSeconds(int.Parse(q["X-Goog-Expires"].ToString(), CultureInfo.InvariantCulture)) < DateTime.UtcNow ||
            !_key.VerifyData(Encoding.UTF8.GetBytes(toSign), Convert.FromHexString(q["X-Goog-Signature"].ToString()), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
        {
            await Error(context, 403, "SignatureDoesNotMatch");
            return;
        }

        var file = new FileInfo(Path.GetFullPath(Path.Combine(_root, Path.Combine(segments))));
        if (!file.FullName.StartsWith(_root, StringComparison.Ordinal) || !file.Exists)
        {
            await Error(context, 404, "NoSuchKey");
            return;
        }

        context.Response.ContentLength = file.Length;
        await context.Response.SendFileAsync(file.FullName);
    }

    private static Task Error(HttpContext context, int status, string message)
    {
        context.Response.StatusCode = status;
        return context.Response.WriteAsync(JsonSerializer.Serialize(new { error = new { code = status, message, errors = new[] { new { message, reason = "error" } } } }));
    }
}
