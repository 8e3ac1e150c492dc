using jalridex.mdcs.models;

namespace jalridex.mdcs.smb.client;

/// <summary>
/// Where and as whom a storage's share is reached. The share path may be "share", "share\folder"
/// or "\\server\share\folder" (either separator); the part after the share name is the folder
/// discovery starts from. A user "DOMAIN\name" logs on to that domain.
/// </summary>
internal sealed record SmbShare(string Server, string Domain, string User, string Password, string ShareName, string RootFolder)
{
    public static SmbShare From(SmbStorage storage, string password)
    {
        var credentials = storage.StorageCredentials;
        var segments = Segments(storage.Source.SharePath);
        var isUnc = storage.Source.SharePath?.Replace('/', '\\').StartsWith(@"\\") == true;
        var server = credentials.Server;
        if (segments.Count > 1 && (isUnc || string.Equals(segments[0], server, StringComparison.OrdinalIgnoreCase)))
        {
            server = string.IsNullOrWhiteSpace(server) ? segments[0] : server;
            segments.RemoveAt(0);
        }

        var user = credentials.User ?? string.Empty;
        var separator = user.IndexOf('\\');
        return new SmbShare(server, separator < 0 ? string.Empty : user[..separator], user[(separator + 1)..], password ?? string.Empty,
            segments.FirstOrDefault() ?? string.Empty, string.Join('\\', segments.Skip(1)));
    }

    /// <summary>A file path relative to the share root; a leading server (as in a share path) and share name are dropped.</summary>
    public string ToSharePath(string filePath)
    {
        var segments = Segments(filePath);
        if (segments.Count > 2 && (filePath.Replace('/', '\\').StartsWith(@"\\") || string.Equals(segments[0], Server, StringComparison.OrdinalIgnoreCase)))
            segments.RemoveAt(0);
        if (segments.Count > 1 && string.Equals(segments[0], ShareName, StringComparison.OrdinalIgnoreCase))
            segments.RemoveAt(0);
        return string.Join('\\', segments);
    }

    public static string Combine(string folder, string name) => folder.Length == 0 ? name : $"{folder}\\{name}";

    private static List<string> Segments(string? path) =>
        (path ?? string.Empty).Split('/', '\\').Where(s => s.Length > 0).ToList();
}
