// Stands in for Google Cloud Storage, for local runs and tests: the routes the Google.Cloud.Storage.V1 client calls
// to read a bucket (bucket and object metadata, listing with a delimiter in pages, the project's buckets), and to change it (resumable
// uploads, object deletes, rewrites, as 074 calls them), the OAuth token endpoint its service account credential calls, and downloads
// through V4 signed URLs. Buckets are the folders <root>/<bucket>.
// On first start it writes a service-account key (<root>/../gcs-service-account.json, token_uri pointing here);
// requests must carry a token issued for that key, or a JWT it signed, and signed URLs must verify against it.
// Arguments: [port] [root]; defaults 8011 and ./gcs.
using System.Collections.Concurrent;
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http.Features;

namespace GoogleCloudStorageServer;

public static class Program
{
    private static readonly ConcurrentDictionary<string, DateTime> Tokens = new();
    private static readonly ConcurrentDictionary<string, (string Bucket, string Name, string Part)> Uploads = new();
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
        // Only iss, exp and the signature are checked here; Google's token endpoint also requires
        // an aud claim naming it.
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

        // PUT {session}: the content of a resumable upload, whose session id stands for the credential that opened it
        if (segments is ["upload", "storage", _, "b", _, "o"] && Uploads.ContainsKey(query["upload_id"].ToString()))
        {
            await UploadContent(context, query["upload_id"].ToString());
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

        // POST /upload/storage/v1/b/{bucket}/o?uploadType=resumable: opens an upload session for the object named in the body
        if (segments is ["upload", "storage", _, "b", var uploadBucket, "o"] && context.Request.Method == "POST")
        {
            await StartUpload(context, uploadBucket);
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
            // Bucket metadata here is just kind, id and name; GCS also returns fields such as
            // location, storageClass and timeCreated.
            await context.Response.WriteAsJsonAsync(new { kind = "storage#bucket", id = bucket, name = bucket });
            return;
        }

        if (segments.Length == 5 && segments[4] == "o")
        {
            await List(context, bucket, bucketDir);
            return;
        }

        var rewrite = Array.IndexOf(segments, "rewriteTo");
        var name = string.Join('/', segments.Skip(5).Take(rewrite < 0 ? int.MaxValue : rewrite - 5));
        var file = new FileInfo(Path.GetFullPath(Path.Combine(bucketDir, name)));
        if (!file.FullName.StartsWith(bucketDir, StringComparison.Ordinal) || !file.Exists)
        {
            await Error(context, 404, "No such object: " + bucket + "/" + name);
            return;
        }

        // POST .../o/{object}/rewriteTo/b/{bucket}/o/{object}: the copy is made in one call
        if (rewrite > 0 && context.Request.Method == "POST" && segments.Length > rewrite + 4)
        {
            await Rewrite(context, file, segments[rewrite + 2], string.Join('/', segments.Skip(rewrite + 4)));
            return;
        }

        if (context.Request.Method == "DELETE")
        {
            // Generation preconditions such as ifGenerationMatch are ignored here; GCS answers 412
            // when one fails.
            file.Delete();
            context.Response.StatusCode = 204;
            return;
        }

        if (query["alt"] == "media")
        {
            await context.Response.SendFileAsync(file.FullName);
            return;
        }

        // Other methods, PATCH included, get the stored description back unchanged; GCS updates
        // the object's metadata on PATCH.
        await context.Response.WriteAsync(Describe(bucket, name, file).ToJsonString());
    }

    private static FileInfo? ObjectFile(string bucket, string name)
    {
        var bucketDir = Path.Combine(_root, bucket);
        var file = new FileInfo(Path.GetFullPath(Path.Combine(bucketDir, name)));
        return Directory.Exists(bucketDir) && !bucket.Contains("..") && file.FullName.StartsWith(bucketDir + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? file : null;
    }

    private static async Task StartUpload(HttpContext context, string bucket)
    {
        // the client sends the object's metadata gzip-compressed
        var body = context.Request.Headers.ContentEncoding == "gzip" ? new GZipStream(context.Request.Body, CompressionMode.Decompress) : context.Request.Body;
        var name = JsonNode.Parse(await new StreamReader(body).ReadToEndAsync())?["name"]?.GetValue<string>() ?? context.Request.Query["name"].ToString();
        if (ObjectFile(bucket, name) is null || name == "")
        {
            await Error(context, 404, "The specified bucket does not exist.");
            return;
        }

        var id = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        Uploads[id] = (bucket, name, Path.Combine(Path.GetTempPath(), "gcs-upload-" + id));
        context.Response.Headers.Location = $"http://{context.Request.Host}/upload/storage/v1/b/{Uri.EscapeDataString(bucket)}/o?uploadType=resumable&upload_id={id}";
    }

    /// <summary>
    /// A chunk at "Content-Range: bytes first-last/total" (total "*" while unknown): appended to the session's part; once the
    /// part holds the total, it becomes the object (200 with its description), else 308 with the range received so far.
    /// </summary>
    private static async Task UploadContent(HttpContext context, string id)
    {
        var (bucket, name, part) = Uploads[id];
        await using (var output = new FileStream(part, FileMode.Append))
        {
            // The start of Content-Range is not checked, so each chunk is appended as received;
            // GCS places it by its offset.
            await context.Request.Body.CopyToAsync(output);
        }

        var range = context.Request.Headers.ContentRange.ToString();
        var total = range.Split('/').Last();
        var length = new FileInfo(part).Length;
        if (total == "*" || long.Parse(total, CultureInfo.InvariantCulture) > length)
        {
            context.Response.StatusCode = 308;
            if (length > 0)
            {
                context.Response.Headers.Range = $"bytes=0-{length - 1}";
            }

            return;
        }

        Uploads.TryRemove(id, out _);
        var file = ObjectFile(bucket, name)!;
        Directory.CreateDirectory(file.DirectoryName!);
        // Hashes sent in the upload's metadata are not compared with the content here, whereas GCS
        // rejects an upload that does not match them.
        File.Move(part, file.FullName, true);
        file.Refresh();
        await context.Response.WriteAsync(Describe(bucket, name, file).ToJsonString());
    }

    private static async Task Rewrite(HttpContext context, FileInfo source, string bucket, string name)
    {
        if (ObjectFile(bucket, name) is not { } target || !Directory.Exists(Path.Combine(_root, bucket)))
        {
            await Error(context, 404, "The specified bucket does not exist.");
            return;
        }

        Directory.CreateDirectory(target.DirectoryName!);
        source.CopyTo(target.FullName, true);
        target.Refresh();
        await context.Response.WriteAsync(new JsonObject
        {
            ["kind"] = "storage#rewriteResponse", ["totalBytesRewritten"] = target.Length.ToString(CultureInfo.InvariantCulture),
            ["objectSize"] = target.Length.ToString(CultureInfo.InvariantCulture), ["done"] = true, ["resource"] = Describe(bucket, name, target)
        }.ToJsonString());
    }

    private static async Task List(HttpContext context, string bucket, string bucketDir)
    {
        // Only prefix, delimiter, pageToken and maxResults are read; versions, startOffset,
        // endOffset and matchGlob are ignored here, unlike GCS.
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
        // A maxResults above 1000 is honored here; GCS returns at most 1000 entries per page.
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

        // maxResults, pageToken and prefix are ignored here, so every bucket comes back in one
        // page.
        await context.Response.WriteAsync(new JsonObject
        {
            ["kind"] = "storage#buckets",
            ["items"] = new JsonArray(Directory.EnumerateDirectories(_root).Select(Path.GetFileName).Order(StringComparer.Ordinal)
                .Select(b => (JsonNode)new JsonObject { ["kind"] = "storage#bucket", ["id"] = b, ["name"] = b }).ToArray())
        }.ToJsonString());
    }

    private static JsonObject Describe(string bucket, string name, FileInfo file)
    {
        var content = File.ReadAllBytes(file.FullName);
        var md5 = Convert.ToBase64String(MD5.HashData(content));
        // contentType is always application/octet-stream here and etag repeats md5Hash; GCS keeps
        // the uploaded content type, gives a distinct etag and also returns metageneration and
        // storageClass.
        return new JsonObject
        {
            ["kind"] = "storage#object", ["id"] = $"{bucket}/{name}/{file.LastWriteTimeUtc.Ticks}", ["name"] = name, ["bucket"] = bucket,
            ["generation"] = file.LastWriteTimeUtc.Ticks.ToString(CultureInfo.InvariantCulture),
            ["size"] = file.Length.ToString(CultureInfo.InvariantCulture), ["md5Hash"] = md5, ["etag"] = md5, ["crc32c"] = Crc32C(content),
            ["contentType"] = "application/octet-stream",
            ["timeCreated"] = file.CreationTimeUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture),
            ["updated"] = file.LastWriteTimeUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture)
        };
    }

    /// <summary>
    /// The CRC32C (Castagnoli) of the content, big-endian in base64, which the client checks an upload against.
    /// </summary>
    private static string Crc32C(byte[] content)
    {
        var crc = 0xFFFFFFFFu;
        foreach (var b in content)
        {
            crc ^= b;
            for (var i = 0; i < 8; i++)
            {
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x82F63B78u : crc >> 1;
            }
        }

        crc = ~crc;
        return Convert.ToBase64String([(byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc]);
    }

    private static async Task SignedDownload(HttpContext context, string raw, string[] segments)
    {
        var q = context.Request.Query;
        var path = raw.Split('?')[0];
        var canonicalQuery = string.Join('&', raw.Split('?', 2)[1].Split('&').Where(p => !p.StartsWith("X-Goog-Signature=", StringComparison.Ordinal)));
        // The method is fixed to GET and host is the only signed header here, so a URL signed for
        // another method or with more signed headers fails to verify; GCS accepts them.
        var canonicalRequest = $"GET\n{path}\n{canonicalQuery}\nhost:{context.Request.Host}\n\nhost\nUNSIGNED-PAYLOAD";
        var scope = q["X-Goog-Credential"].ToString();
        var toSign = $"GOOG4-RSA-SHA256\n{q["X-Goog-Date"]}\n{scope[(scope.IndexOf('/') + 1)..]}\n{Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(canonicalRequest)))}";
        var signed = DateTime.ParseExact(q["X-Goog-Date"].ToString(), "yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        // X-Goog-Expires is not capped here; GCS rejects values above seven days (604800 seconds).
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
        // The reason is always "error" here; GCS gives a specific one such as notFound.
        return context.Response.WriteAsync(JsonSerializer.Serialize(new { error = new { code = status, message, errors = new[] { new { message, reason = "error" } } } }));
    }
}
