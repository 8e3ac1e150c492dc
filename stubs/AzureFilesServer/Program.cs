// Stands in for the Azure Files REST service, for local runs and tests: the routes the Azure Files SDK
// (Azure.Storage.Files.Shares) calls to read a share: the account's share list, share and directory properties,
// directory listing, file range list and download; and those the remediation worker (073) calls to change one:
// create and delete a directory, create a file, write a range, rename and delete a file. Path-style addressing: http://127.0.0.1:<port>/<account>/<share>/<path>.
// Shares are the folders <root>/<account>/<share>. Requests are checked like the service does: a Shared Key
// signature (Authorization header) or a service SAS signature (sig query), against the account keys given
// in AZURE_FILES_ACCOUNTS ("name=base64key,..."; default: the public development account devstoreaccount1).
// Arguments: [port] [root]; defaults 8012 and ./azurefiles.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http.Features;

namespace AzureFilesServer;

public static class Program
{
    private const string DevAccount = "devstoreaccount1=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

    public static void Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0]) : 8012;
        var root = Path.GetFullPath(args.Length > 1 ? args[1] : "azurefiles");
        var keys = (Environment.GetEnvironmentVariable("AZURE_FILES_ACCOUNTS") ?? DevAccount)
            .Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(a => a.Split('=', 2)).ToDictionary(a => a[0], a => Convert.FromBase64String(a[1]));
        Directory.CreateDirectory(root);

        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.ClearProviders();
        var app = builder.Build();
        app.Run(context => Handle(context, root, keys));
        app.Run();
    }

    private static async Task Handle(HttpContext context, string root, IReadOnlyDictionary<string, byte[]> keys)
    {
        var request = context.Request;
        var segments = request.Path.Value!.Trim('/').Split('/', 3);
        if ((segments.Length < 2 && request.Query["comp"] != "list") || !keys.TryGetValue(segments[0], out var key))
        {
            await Error(context, 400, "InvalidUri");
            return;
        }

        var (account, share, path) = (segments[0], segments.Length > 1 ? segments[1] : "", segments.Length > 2 ? segments[2].Trim('/') : "");
        if (!Authorized(request, account, share, path, key))
        {
            await Error(context, 403, "AuthenticationFailed");
            return;
        }

        if (share == "")
        {
            await ListShares(context, account, new DirectoryInfo(Path.Combine(root, account)));
            return;
        }

        var shareDir = Path.Combine(root, account, share);
        var full = Path.GetFullPath(Path.Combine(shareDir, path));
        if (!full.StartsWith(shareDir, StringComparison.Ordinal))
        {
            await Error(context, 400, "InvalidResourceName");
            return;
        }

        string? restype = request.Query["restype"], comp = request.Query["comp"];
        if (!Directory.Exists(shareDir))
        {
            await Error(context, 404, "ShareNotFound");
            return;
        }

        // Shares themselves cannot be created or deleted here. A PUT or DELETE on a share's root
        // never reaches Change and is answered as a read.
        if (request.Method is "PUT" or "DELETE" && path != "")
        {
            await Change(context, shareDir, full, restype, comp);
            return;
        }

        if (restype == "share" && path == "")
        {
            SetProperties(context.Response, new DirectoryInfo(shareDir));
            return;
        }

        if (restype == "directory")
        {
            if (!Directory.Exists(full))
            {
                await Error(context, 404, Directory.Exists(Path.GetDirectoryName(full)) ? "ResourceNotFound" : "ParentNotFound");
                return;
            }

            if (comp == "list")
            {
                await List(context, account, share, path, new DirectoryInfo(full));
                return;
            }

            SetProperties(context.Response, new DirectoryInfo(full));
            return;
        }

        var file = new FileInfo(full);
        if (!file.Exists)
        {
            await Error(context, 404, "ResourceNotFound");
            return;
        }

        SetProperties(context.Response, file);
        context.Response.Headers["x-ms-content-length"] = file.Length.ToString(CultureInfo.InvariantCulture);
        if (comp == "rangelist")
        {
            // This always gives one range covering the whole length, even over bytes never written
            // or ones cleared, whereas the service lists only the ranges that hold data.
            var ranges = new XElement("Ranges", file.Length == 0 ? null :
                new XElement("Range", new XElement("Start", 0), new XElement("End", file.Length - 1)));
            await Xml(context, ranges);
            return;
        }

        if (request.Method == "HEAD")
        {
            context.Response.ContentLength = file.Length;
            return;
        }

        context.Response.ContentType = "application/octet-stream";
        context.Response.ContentLength = file.Length;
        // Any Range or x-ms-range header is ignored, so the whole file is always sent with status
        // 200, where the service would answer 206 with just the bytes asked for.
        await context.Response.SendFileAsync(file.FullName);
    }

    private static async Task Change(HttpContext context, string shareDir, string full, string? restype, string? comp)
    {
        var (request, response) = (context.Request, context.Response);
        if (!Directory.Exists(Path.GetDirectoryName(full)))
        {
            await Error(context, 404, "ParentNotFound");
            return;
        }

        if (restype == "directory" && request.Method == "PUT")
        {
            if (Path.Exists(full))
            {
                await Error(context, 409, "ResourceAlreadyExists");
                return;
            }

            response.StatusCode = 201;
            SetProperties(response, Directory.CreateDirectory(full));
            return;
        }

        if (restype == "directory")
        {
            if (!Directory.Exists(full) || Directory.EnumerateFileSystemEntries(full).Any())
            {
                await Error(context, Directory.Exists(full) ? 409 : 404, Directory.Exists(full) ? "DirectoryNotEmpty" : "ResourceNotFound");
                return;
            }

            Directory.Delete(full);
            response.StatusCode = 202;
            return;
        }

        if (request.Method == "PUT" && comp is null && request.Headers["x-ms-type"] == "file")
        {
            await using (var created = new FileStream(full, FileMode.Create, FileAccess.Write))
            {
                created.SetLength(long.Parse(request.Headers["x-ms-content-length"].ToString(), CultureInfo.InvariantCulture));
            }

            response.StatusCode = 201;
            SetProperties(response, new FileInfo(full));
            return;
        }

        var source = full;
        if (comp == "rename")
        {
            // Only the path after the account and share is taken from the source URL. The account
            // and share it names are not compared with the target's.
            var sourcePath = Uri.UnescapeDataString(new Uri(request.Headers["x-ms-file-rename-source"].ToString()).AbsolutePath).Split('/', 4);
            source = Path.GetFullPath(Path.Combine(shareDir, sourcePath.Length > 3 ? sourcePath[3] : ""));
        }

        if (!source.StartsWith(shareDir, StringComparison.Ordinal) || !File.Exists(source))
        {
            await Error(context, 404, "ResourceNotFound");
            return;
        }

        if (request.Method == "DELETE")
        {
            File.Delete(full);
            response.StatusCode = 202;
            return;
        }

        if (comp == "rename")
        {
            if (Path.Exists(full) && request.Headers["x-ms-file-rename-replace-if-exists"] != "true")
            {
                await Error(context, 409, "ResourceAlreadyExists");
                return;
            }

            File.Move(source, full, true);
            SetProperties(response, new FileInfo(full));
            return;
        }

        if (comp != "range")
        {
            await Error(context, 400, "UnsupportedHttpVerb");
            return;
        }

        var range = request.Headers["x-ms-range"].ToString().Replace("bytes=", "").Split('-').Select(long.Parse).ToArray();
        await using (var file = new FileStream(full, FileMode.Open, FileAccess.Write))
        {
            file.Position = range[0];
            if (request.Headers["x-ms-write"] == "clear")
            {
                await file.WriteAsync(new byte[range[1] - range[0] + 1]);
            }
            else
            {
                // The body is written whole from the range start, and its length is not checked
                // against the x-ms-range end, which the service requires to match.
                await request.Body.CopyToAsync(file);
            }
        }

        response.StatusCode = 201;
        SetProperties(response, new FileInfo(full));
    }

    /// <summary>
    /// Every share comes back in one response with an empty NextMarker. Prefix, marker and
    /// maxresults are ignored, so there is never a second page.
    /// </summary>
    private static Task ListShares(HttpContext context, string account, DirectoryInfo accountDirectory) =>
        Xml(context, new XElement("EnumerationResults",
            new XAttribute("ServiceEndpoint", $"http://{context.Request.Host}/{account}"),
            new XElement("Shares", (accountDirectory.Exists ? accountDirectory.EnumerateDirectories() : [])
                .OrderBy(d => d.Name, StringComparer.Ordinal)
                .Select(d => new XElement("Share", new XElement("Name", d.Name),
                    new XElement("Properties", new XElement("Last-Modified", d.LastWriteTimeUtc.ToString("R")), new XElement("Etag", ETag(d)))))),
            new XElement("NextMarker")));

    private static async Task List(HttpContext context, string account, string share, string path, DirectoryInfo directory)
    {
        var prefix = context.Request.Query["prefix"].ToString();
        var entries = directory.EnumerateFileSystemInfos()
            .Where(e => e.Name.StartsWith(prefix, StringComparison.Ordinal))
            .OrderBy(e => e.Name, StringComparer.Ordinal)
            .Select(e => new XElement(e is DirectoryInfo ? "Directory" : "File",
                new XElement("FileId", FileId(e)),
                new XElement("Name", e.Name),
                new XElement("Properties",
                    e is FileInfo f ? new XElement("Content-Length", f.Length) : null,
                    new XElement("CreationTime", e.CreationTimeUtc.ToString("O")),
                    new XElement("LastAccessTime", e.LastAccessTimeUtc.ToString("O")),
                    new XElement("LastWriteTime", e.LastWriteTimeUtc.ToString("O")),
                    new XElement("ChangeTime", e.LastWriteTimeUtc.ToString("O")),
                    new XElement("Last-Modified", e.LastWriteTimeUtc.ToString("R")),
                    new XElement("Etag", ETag(e))),
                new XElement("Attributes", e is DirectoryInfo ? "Directory" : "Archive")));
        // Entries are never paged: marker and maxresults are ignored and NextMarker is always
        // empty, unlike the service.
        var result = new XElement("EnumerationResults",
            new XAttribute("ServiceEndpoint", $"http://{context.Request.Host}/{account}"),
            new XAttribute("ShareName", share), new XAttribute("DirectoryPath", path),
            new XElement("Prefix", prefix), new XElement("DirectoryId", FileId(directory)),
            new XElement("Entries", entries), new XElement("NextMarker"));
        await Xml(context, result);
    }

    private static bool Authorized(HttpRequest request, string account, string share, string path, byte[] key)
    {
        string? sig = request.Query["sig"];
        if (sig is not null)
        {
            // Only the expiry and an r among the permissions are checked, for writes as well, and
            // the start time st is not. The service checks st and the permission each operation
            // needs.
            if (!DateTimeOffset.TryParse(request.Query["se"], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var expiry) ||
                expiry < DateTimeOffset.UtcNow || !request.Query["sp"].ToString().Contains('r'))
            {
                return false;
            }

            var resource = path == "" ? $"/file/{account}/{share}" : $"/file/{account}/{share}/{path}";
            var toSign = string.Join("\n", request.Query["sp"], request.Query["st"], request.Query["se"], resource,
                request.Query["si"], request.Query["sip"], request.Query["spr"], request.Query["sv"],
                request.Query["rscc"], request.Query["rscd"], request.Query["rsce"], request.Query["rscl"], request.Query["rsct"]);
            return Sign(key, toSign) == sig;
        }

        var authorization = request.Headers.Authorization.ToString();
        if (!authorization.StartsWith($"SharedKey {account}:", StringComparison.Ordinal))
        {
            return false;
        }

        var h = request.Headers;
        var length = h.ContentLength is null or 0 ? "" : h.ContentLength.Value.ToString(CultureInfo.InvariantCulture);
        var sb = new StringBuilder();
        sb.Append(request.Method.ToUpperInvariant()).Append('\n')
            .Append(h.ContentEncoding).Append('\n').Append(h.ContentLanguage).Append('\n').Append(length).Append('\n')
            .Append(h.ContentMD5).Append('\n').Append(h.ContentType).Append('\n')
            .Append(h.ContainsKey("x-ms-date") ? "" : h.Date.ToString()).Append('\n')
            .Append(h.IfModifiedSince).Append('\n').Append(h.IfMatch).Append('\n').Append(h.IfNoneMatch).Append('\n')
            .Append(h.IfUnmodifiedSince).Append('\n').Append(h.Range).Append('\n');
        foreach (var header in h.Where(x => x.Key.StartsWith("x-ms-", StringComparison.OrdinalIgnoreCase))
                     .Select(x => (Name: x.Key.ToLowerInvariant(), Value: x.Value.ToString()))
                     .OrderBy(x => x.Name, StringComparer.Ordinal))
        {
            sb.Append(header.Name).Append(':').Append(header.Value.TrimStart()).Append('\n');
        }

        var rawPath = request.HttpContext.Features.Get<IHttpRequestFeature>()!.RawTarget.Split('?')[0];
        sb.Append('/').Append(account).Append(rawPath);
        foreach (var q in request.Query.OrderBy(q => q.Key, StringComparer.Ordinal))
        {
            sb.Append('\n').Append(q.Key.ToLowerInvariant()).Append(':').Append(q.Value.ToString());
        }

        return Sign(key, sb.ToString()) == authorization[(authorization.IndexOf(':') + 1)..];
    }

    private static string Sign(byte[] key, string text) =>
        Convert.ToBase64String(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(text)));

    private static string ETag(FileSystemInfo info) => $"\"0x{info.LastWriteTimeUtc.Ticks:X}\"";

    private static string FileId(FileSystemInfo info) =>
        BitConverter.ToUInt64(SHA256.HashData(Encoding.UTF8.GetBytes(info.FullName))).ToString(CultureInfo.InvariantCulture);

    private static void SetProperties(HttpResponse response, FileSystemInfo info)
    {
        response.Headers.ETag = ETag(info);
        response.Headers.LastModified = info.LastWriteTimeUtc.ToString("R");
        response.Headers["x-ms-file-creation-time"] = info.CreationTimeUtc.ToString("O");
        response.Headers["x-ms-file-last-write-time"] = info.LastWriteTimeUtc.ToString("O");
        // Change time is reported as the last write time, and the attributes below as just
        // Directory or Archive, rather than values the service keeps for each item.
        response.Headers["x-ms-file-change-time"] = info.LastWriteTimeUtc.ToString("O");
        response.Headers["x-ms-file-attributes"] = info is DirectoryInfo ? "Directory" : "Archive";
        response.Headers["x-ms-file-id"] = FileId(info);
        response.Headers["x-ms-type"] = info is DirectoryInfo ? "Directory" : "File";
        // One fixed version is reported whatever x-ms-version the request sent.
        response.Headers["x-ms-version"] = "2025-05-05";
    }

    private static Task Xml(HttpContext context, XElement element)
    {
        context.Response.ContentType = "application/xml";
        return context.Response.WriteAsync("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + element.ToString(SaveOptions.DisableFormatting));
    }

    private static Task Error(HttpContext context, int status, string code)
    {
        context.Response.StatusCode = status;
        context.Response.Headers["x-ms-error-code"] = code;
        // The message only repeats the code, where the service gives descriptive text.
        return Xml(context, new XElement("Error", new XElement("Code", code), new XElement("Message", code)));
    }
}
