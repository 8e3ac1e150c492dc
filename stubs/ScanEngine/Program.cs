// Stands in for the scanning engine's REST API (the routes the scanning library calls), for local
// runs and tests. Listens on 127.0.0.1:<port> (first argument, else SCAN_ENGINE_PORT, else 8008).
// Every uploaded file is hashed and judged from its own bytes: content holding the EICAR anti-virus
// test string is infected, anything else has no threat. Results are kept in memory. The sanitized copy of
// a scanned file (/file/converted/<data id>) is its bytes with every EICAR test string taken out. A zip is
// opened and each member scanned as a file of its own (/file/<data id>/extracted_files lists them with their
// verdicts); the archive is infected when its bytes or any member are. Its one rule, multiscan (/file/rules,
// /admin/config/rule), is made from its one workflow (/admin/config/workflow/1), whose options turn on the technologies
// the stand-in performs, scanning and Deep CDR (the sanitized copy), and leave data loss prevention and sandbox off.
// When SCAN_ENGINE_APIKEY is set, requests must carry it in the "apikey" header.
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace ScanEngine;

public static class Program
{
    private const string EngineId = "stand-in-av";
    private const string EngineName = "StandInAV";
    private const string EngineVersion = "1.0.0";

    // Split so that the source file itself carries no complete test signature.
    private static readonly byte[] Eicar = Encoding.ASCII.GetBytes(
        @"X5O!P%@AP[4\PZX54(P^)7CC)7}$" + "EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*");

    private static readonly DateTime DefinitionTime = DateTime.UtcNow.Date;
    private static readonly ConcurrentDictionary<string, Scan> Scans = new();

    public static void Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0])
            : int.TryParse(Environment.GetEnvironmentVariable("SCAN_ENGINE_PORT"), out var p) ? p : 8008;
        var apiKey = Environment.GetEnvironmentVariable("SCAN_ENGINE_APIKEY");

        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();

        app.Use(async (context, next) =>
        {
            if (!string.IsNullOrEmpty(apiKey) && context.Request.Headers["apikey"] != apiKey
                && context.Request.Path != "/version" && context.Request.Path != "/apiversion" && context.Request.Path != "/readyz")
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                await context.Response.WriteAsJsonAsync(new Dictionary<string, object> { ["err"] = "Invalid apikey" });
                return;
            }

            await next(context);
        });

        // Scanning finishes before this response is sent, so every report is complete at once with
        // progress 100. The engine instead scans in the background and reports progress as it
        // goes.
        app.MapPost("/file", async (HttpRequest request) =>
        {
            using var body = new MemoryStream();
            await request.Body.CopyToAsync(body);
            var headers = request.Headers;
            // The rule header selects nothing here. It is only echoed back as the profile in the
            // report, and every upload is scanned the same way.
            var scan = Scan.Of(body.ToArray(), Uri.UnescapeDataString(headers["filename"].ToString()), headers["rule"].ToString(),
                headers["user_agent"].ToString(), headers["engine_stat"] == "1");
            foreach (var scanned in scan.WithMembers()) Scans[scanned.DataId] = scanned;
            return Results.Json(new Dictionary<string, object> { ["data_id"] = scan.DataId });
        });

        app.MapGet("/file/{dataId}", (string dataId) =>
            Scans.TryGetValue(dataId, out var scan) ? Results.Json(scan.Report()) : NotFound(dataId));

        app.MapGet("/file/{dataId}/extracted_files", (string dataId) =>
            Scans.TryGetValue(dataId, out var scan) ? Results.Json(scan.ExtractedFiles(true)) : NotFound(dataId));

        app.MapGet("/file/converted/{dataId}", (string dataId) =>
            Scans.TryGetValue(dataId, out var scan)
                ? Results.File(scan.Sanitized(), "application/octet-stream", scan.FileName)
                : NotFound(dataId));

        // Nothing can be cancelled, since every scan is already done; this route only confirms
        // that the data id is known.
        app.MapPost("/file/{dataId}/cancel", (string dataId) =>
            Scans.ContainsKey(dataId) ? Results.Json(new Dictionary<string, object> { ["data_id"] = dataId }) : NotFound(dataId));

        app.MapGet("/hash/{hash}", (string hash) =>
            Scans.Values.FirstOrDefault(s => s.Hashes.Contains(hash.ToLowerInvariant())) is { } scan
                ? Results.Json(scan.Report())
                : Results.Json(new Dictionary<string, object> { [hash.ToUpperInvariant()] = "Not Found" }, statusCode: 404));

        app.MapGet("/apiversion", () => Results.Json(new Dictionary<string, object> { ["version"] = "v4" }));
        app.MapGet("/version", () => Results.Json(new Dictionary<string, object> { ["version"] = EngineVersion, ["product_id"] = "scan-engine-stand-in" }));
        app.MapGet("/stat/packages", () => Results.Json(new[] { EngineStatus() }));
        // The stand-in holds no licence: it answers as an engine whose licence has run out, so the licence check
        // that adding an instance with an API key runs refuses it.
        app.MapGet("/admin/license", () => Results.Json(new Dictionary<string, object>
        {
            ["product_id"] = "scan-engine-stand-in", ["product_name"] = EngineName, ["days_left"] = 0
        }));
        // The scan queue is always reported as empty.
        app.MapGet("/readyz", () => Results.Json(new Dictionary<string, object>
        {
            ["scan_queue"] = new Dictionary<string, object> { ["number_in_queue"] = 0 }
        }));
        // Exactly one node is always reported: this process, with the memory and disk figures of
        // the machine it runs on.
        app.MapGet("/stat/nodes", (HttpRequest request) =>
        {
            var memory = GC.GetGCMemoryInfo();
            var disk = new DriveInfo(Path.GetPathRoot(Path.GetTempPath())!);
            return Results.Json(new Dictionary<string, object>
            {
                ["statuses"] = new[]
                {
                    new Dictionary<string, object>
                    {
                        ["address"] = $"{request.Scheme}://{request.Host}",
                        ["scan_queue"] = 0,
                        ["total_mem"] = memory.TotalAvailableMemoryBytes,
                        ["available_mem"] = memory.TotalAvailableMemoryBytes - memory.MemoryLoadBytes,
                        ["total_disk_space"] = disk.TotalSize,
                        ["free_disk_space"] = disk.AvailableFreeSpace
                    }
                }
            });
        });
        app.MapGet("/file/rules", () => Results.Json(new[]
        {
            new Dictionary<string, object>
            {
                ["name"] = "multiscan",
                ["max_file_size"] = 0,
                ["global_timeout"] = new Dictionary<string, object> { ["enabled"] = false, ["value"] = 0 }
            }
        }));
        app.MapGet("/admin/config/rule", () => Results.Json(new[]
        {
            new Dictionary<string, object> { ["id"] = 1, ["name"] = "multiscan", ["workflow_id"] = 1, ["option_values"] = new Dictionary<string, object>() }
        }));
        app.MapGet("/admin/config/workflow/{id}", (string id) => id == "1"
            ? Results.Json(new Dictionary<string, object>
            {
                ["id"] = 1, ["name"] = "File process", ["option_values"] = new Dictionary<string, object>
                {
                    ["scan.filescan"] = true, ["ds.filescan"] = true, ["dlp.filescan"] = false, ["filescanio.filescan"] = false
                }
            })
            : Results.Json(new Dictionary<string, object> { ["err"] = $"Unknown workflow {id}" }, statusCode: 404));

        app.Run();
    }

    private static IResult NotFound(string dataId) =>
        Results.Json(new Dictionary<string, object> { ["err"] = $"Unknown data_id {dataId}" }, statusCode: 404);

    private static Dictionary<string, object> EngineStatus() => new()
    {
        ["eng_id"] = EngineId,
        ["eng_name"] = EngineName,
        ["eng_ver"] = EngineVersion,
        ["eng_type"] = "av",
        ["engine_type"] = "av",
        ["type"] = "av",
        ["db_ver"] = DefinitionTime.ToString("yyyyMMdd"),
        ["def_time"] = DefinitionTime.ToString("O"),
        ["download_time"] = DefinitionTime.ToString("O"),
        ["download_progress"] = 100,
        ["active"] = true,
        ["abandoned"] = false,
        ["pinned"] = false,
        ["state"] = "production"
    };

    private sealed record Scan(string DataId, string FileName, string Rule, string UserAgent, bool WithEngines,
        byte[] Content, long Size, string Md5, string Sha1, string Sha256, (string Category, string Description, string Extension) Type,
        bool Infected, DateTime Started, TimeSpan Took, Scan[] Members)
    {
        public string[] Hashes => [Md5, Sha1, Sha256];

        public static Scan Of(byte[] content, string fileName, string rule, string userAgent, bool withEngines)
        {
            var started = DateTime.UtcNow;
            var members = MembersOf(content, rule, userAgent, withEngines);
            var infected = content.AsSpan().IndexOf(Eicar) >= 0 || members.Any(m => m.Infected);
            return new Scan(Guid.NewGuid().ToString("N"), fileName, rule, userAgent, withEngines, content, content.LongLength,
                Convert.ToHexStringLower(MD5.HashData(content)), Convert.ToHexStringLower(SHA1.HashData(content)),
                Convert.ToHexStringLower(SHA256.HashData(content)), TypeOf(content), infected, started, DateTime.UtcNow - started,
                members);
        }

        private static Scan[] MembersOf(byte[] content, string rule, string userAgent, bool withEngines)
        {
            if (!content.AsSpan().StartsWith("PK\u0003\u0004"u8)) return [];
            try
            {
                using var zip = new ZipArchive(new MemoryStream(content), ZipArchiveMode.Read);
                return zip.Entries.Where(e => !e.FullName.EndsWith('/')).Select(e =>
                {
                    using var member = new MemoryStream();
                    using (var entry = e.Open()) entry.CopyTo(member);
                    return Of(member.ToArray(), e.FullName, rule, userAgent, withEngines);
                }).ToArray();
            }
            catch (InvalidDataException)
            {
                return [];
            }
        }

        public IEnumerable<Scan> WithMembers() => Members.SelectMany(m => m.WithMembers()).Prepend(this);

        public Dictionary<string, object?> ExtractedFiles(bool withFiles)
        {
            var extracted = new Dictionary<string, object?>
            {
                ["data_id"] = DataId,
                ["scan_result_i"] = Members.Any(m => m.Infected) ? 1 : 0,
                ["detected_by"] = Members.Count(m => m.Infected),
                ["files_extracted_count"] = Members.Length,
                ["total_extracted_files"] = Members.Length
            };
            if (withFiles)
            {
                extracted["files_in_archive"] = Members.Select(m => new Dictionary<string, object?>
                {
                    ["display_name"] = m.FileName,
                    ["data_id"] = m.DataId,
                    ["file_type"] = m.Type.Extension,
                    ["file_type_description"] = m.Type.Description,
                    ["scan_result_i"] = m.Infected ? 1 : 0,
                    ["scan_all_result_i"] = m.Infected ? 1 : 0,
                    ["detected_by"] = m.Infected ? 1 : 0,
                    ["scanned_with"] = 1,
                    ["progress_percentage"] = 100,
                    ["file_size"] = m.Size,
                    ["process_info"] = m.Report()["process_info"]
                }).ToArray();
            }

            return extracted;
        }

        public byte[] Sanitized()
        {
            using var sanitized = new MemoryStream();
            var rest = Content.AsSpan();
            for (var at = rest.IndexOf(Eicar); at >= 0; at = rest.IndexOf(Eicar))
            {
                sanitized.Write(rest[..at]);
                rest = rest[(at + Eicar.Length)..];
            }

            sanitized.Write(rest);
            return sanitized.ToArray();
        }

        public Dictionary<string, object?> Report()
        {
            var verdict = Infected ? 1 : 0;
            var report = new Dictionary<string, object?>
            {
                ["data_id"] = DataId,
                ["scanned_on"] = EngineName,
                ["file_info"] = new Dictionary<string, object?>
                {
                    ["file_size"] = Size,
                    ["upload_timestamp"] = Started.ToString("O"),
                    ["md5"] = Md5,
                    ["sha1"] = Sha1,
                    ["sha256"] = Sha256,
                    ["file_type_category"] = Type.Category,
                    ["file_type_description"] = Type.Description,
                    ["file_type_extension"] = Type.Extension,
                    ["display_name"] = FileName
                },
                ["scan_results"] = new Dictionary<string, object?>
                {
                    ["data_id"] = DataId,
                    ["scan_details"] = new Dictionary<string, object?>
                    {
                        [EngineName] = new Dictionary<string, object?>
                        {
                            ["threat_found"] = Infected ? "EICAR-Test-File" : string.Empty,
                            ["scan_result_i"] = verdict,
                            ["def_time"] = DefinitionTime.ToString("O"),
                            ["scan_time"] = (int)Took.TotalMilliseconds,
                            ["wait_time"] = 0,
                            ["eng_id"] = EngineId
                        }
                    },
                    ["scan_all_result_i"] = verdict,
                    ["scan_all_result_a"] = Infected ? "Infected" : "No Threat Detected",
                    ["start_time"] = Started.ToString("O"),
                    ["total_time"] = (int)Took.TotalMilliseconds,
                    ["total_avs"] = 1,
                    ["total_detections"] = verdict,
                    ["progress_percentage"] = 100
                },
                ["process_info"] = new Dictionary<string, object?>
                {
                    ["progress_percentage"] = 100,
                    ["result"] = Infected ? "Blocked" : "Allowed",
                    ["blocked_reason"] = Infected ? "Infected" : string.Empty,
                    ["profile"] = Rule,
                    ["user_agent"] = UserAgent,
                    ["file_type_skipped_scan"] = false,
                    ["processing_time"] = (int)Took.TotalMilliseconds,
                    ["queue_time"] = 0,
                    ["post_processing"] = new Dictionary<string, object?> { ["actions_ran"] = string.Empty, ["actions_failed"] = string.Empty }
                }
            };
            if (Members.Length > 0)
            {
                report["extracted_files"] = ExtractedFiles(false);
            }

            if (WithEngines)
            {
                report["engines"] = new Dictionary<string, object> { ["av"] = new[] { EngineStatus() } };
            }

            return report;
        }

        private static (string, string, string) TypeOf(byte[] content)
        {
            var span = content.AsSpan();
            if (span.StartsWith("%PDF"u8)) return ("D", "Adobe Portable Document Format (PDF)", "pdf");
            if (span.StartsWith("PK\u0003\u0004"u8)) return ("A", "ZIP compressed archive", "zip");
            if (span.StartsWith("MZ"u8)) return ("AP", "Windows executable", "exe");
            if (span.StartsWith((byte[])[0x89, 0x50, 0x4E, 0x47])) return ("G", "Portable Network Graphics", "png");
            return content.All(b => b is >= 0x20 and < 0x7f or (byte)'\r' or (byte)'\n' or (byte)'\t')
                ? ("T", "ASCII text", "txt")
                : ("OTHER", "Binary data", "bin");
        }
    }
}
