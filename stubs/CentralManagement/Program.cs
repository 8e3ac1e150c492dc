// Stands in for the CM8 and CM10 central-management servers (servers that enrol and command other machines), for local runs
// and tests: the routes the OCM library's Cm8ApiClient (/console/...) and Cm10ApiClient (/fscan/api/v2/...) call.
// Listens on 127.0.0.1:<port> (first argument, else 8013). What an instance PUTs or POSTs is kept in memory under its path
// and served back by GET/HEAD (ETag and hashes are the SHA-256 of what is kept); enrolment and token refresh issue new
// random keys. Every request received is recorded and listed, newest last, by GET /received.
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace CentralManagement;

public static class Program
{
    private sealed record Received(string Method, string Path, Dictionary<string, string> Headers, string Body, DateTime At);

    private static readonly ConcurrentDictionary<string, string> Kept = new();
    private static readonly ConcurrentQueue<Received> Requests = new();

    public static void Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0]) : 8013;
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var app = builder.Build();

        app.MapGet("/received", () => Results.Json(Requests.ToArray()));
        app.Map("/{**path}", async (HttpContext context, string path) =>
        {
            var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
            Requests.Enqueue(new Received(context.Request.Method, "/" + path,
                context.Request.Headers.ToDictionary(h => h.Key.ToLowerInvariant(), h => h.Value.ToString()), body, DateTime.UtcNow));
            return Answer(context, context.Request.Method, "/" + path, body);
        });
        app.Run();
    }

    private static IResult Answer(HttpContext context, string method, string path, string body)
    {
        var cm10 = path.StartsWith("/fscan/api/v2/", StringComparison.Ordinal) ? path["/fscan/api/v2".Length..] : null;
        switch (method)
        {
            case "GET" when path.EndsWith("/regCode", StringComparison.Ordinal):
                if (string.IsNullOrEmpty(context.Request.Headers["reg-code"])) return Results.Unauthorized();
                context.Response.Headers["new-api-key"] = NewKey();
                context.Response.Headers["version"] = "8";
                return Results.Ok();
            case "POST" when cm10 == "/instance/enroll":
                return Results.Json(new { agentToken = NewKey(), instanceId = Guid.NewGuid().ToString(), assignedGroup = "default" });
            case "POST" when cm10 == "/token/refresh":
                return Results.Json(new { agentToken = NewKey() });
            case "POST" when cm10 == "/instance/heartbeat":
                return Results.Json(new
                {
                    confHash = Hash("/fscan/api/v2/config/general"),
                    vpackHash = Hash("/fscan/api/v2/instance/vpack"),
                    hasCommand = Kept.TryGetValue("/fscan/api/v2/commands", out var commands) && commands != "[]"
                });
            case "GET" when cm10 == "/commands":
                return Results.Text(Kept.GetValueOrDefault(path, "[]"), "application/json");
            case "POST" when path.EndsWith("/detach", StringComparison.Ordinal) || cm10 == "/instance/unenroll":
                foreach (var key in Kept.Keys.Where(k => k.StartsWith(path[..path.LastIndexOf('/')], StringComparison.Ordinal)))
                    Kept.TryRemove(key, out _);
                return Results.Ok();
            case "PUT" or "POST":
                Kept[path] = body;
                context.Response.Headers.ETag = $"\"{Hash(path)}\"";
                return Results.Ok();
            case "DELETE":
                return Kept.TryRemove(path, out _) ? Results.Ok() : Results.NotFound();
            case "HEAD" or "GET" when Kept.TryGetValue(path, out var kept):
                context.Response.Headers.ETag = $"\"{Hash(path)}\"";
                context.Response.Headers["version"] = "1";
                return method == "HEAD" ? Results.Ok() : Results.Text(kept, "application/json");
            default:
                return Results.NotFound();
        }
    }

    private static string? Hash(string path) =>
        Kept.TryGetValue(path, out var kept) ? Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(kept))).ToLowerInvariant() : null;

    private static string NewKey() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
}
