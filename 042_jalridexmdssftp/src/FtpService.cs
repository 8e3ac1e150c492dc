/*
 * Wraps FluentFTP's AsyncFtpClient behind IFtpService. Each public operation calls Connect, works
 * on that client and disposes it on exit. The two Validate methods turn any non-cancellation
 * failure into false with a warning. Listing, lookup, delete, rename, upload and download let
 * exceptions reach the caller. Objects are returned as FtpObject values built by ToFtpObject,
 * whose Hash serves as a change fingerprint.
 */
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using FluentFTP;
using FluentFTP.Exceptions;
using Serilog;

namespace jalridex.mdss.ftp;

/// <summary>
/// Each call opens its own connection and closes it when done. TLS is used when the server offers
/// it (explicit FTPS), plain FTP otherwise.
/// </summary>
public sealed class FtpService : IFtpService
{
    private readonly string _host;
    private readonly int _port;
    private readonly NetworkCredential _credential;

    /// <summary>
    /// The constructor is internal, so instances are created inside this assembly. The one
    /// credential is reused for every connection.
    /// </summary>
    internal FtpService(string host, int port, NetworkCredential credential)
    {
        _host = host;
        _port = port;
        _credential = credential;
    }

    public async Task<bool> ValidateConnection(CancellationToken cancellationToken = default)
    {
        try
        {
            await using var client = await Connect(cancellationToken);
            return client.IsConnected;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Log.Warning(e, "FTP connection to {Host}:{Port} failed", _host, _port);
            return false;
        }
    }

    public async Task<bool> ValidateConnectionWithFolder(string folderPath, CancellationToken cancellationToken = default)
    {
        try
        {
            await using var client = await Connect(cancellationToken);
            // Connection and login failures also land in the catch and return false, so false does
            // not distinguish a missing folder from an unreachable server.
            return await client.DirectoryExists(folderPath, cancellationToken);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Log.Warning(e, "FTP folder {Folder} on {Host}:{Port} could not be reached", folderPath, _host, _port);
            return false;
        }
    }

    public async IAsyncEnumerable<FtpObject> GetObjects(string directoryPath, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await using var client = await Connect(cancellationToken);
        // Modify and Size ask FluentFTP to fetch modification times and sizes, which ToFtpObject
        // needs for the fingerprint. The same token serves as both the operation token and the
        // enumerator token. Links and other entry types are skipped.
        await foreach (var item in client.GetListingEnumerable(directoryPath, FtpListOption.Modify | FtpListOption.Size, cancellationToken, cancellationToken))
        {
            if (item.Type is FtpObjectType.File or FtpObjectType.Directory)
            {
                yield return ToFtpObject(item);
            }
        }
    }

    public async Task<FtpObject> GetObject(string objectPath, CancellationToken cancellationToken = default)
    {
        await using var client = await Connect(cancellationToken);
        return await GetObject(client, objectPath, cancellationToken);
    }

    public async Task Delete(string relativePath, CancellationToken cancellationToken = default)
    {
        await using var client = await Connect(cancellationToken);
        await client.DeleteFile(relativePath, cancellationToken);
    }

    public async Task<FtpObject> Rename(string relativePath, string newName, CancellationToken cancellationToken = default)
    {
        var trimmed = relativePath.TrimEnd('/');
        // Trailing slashes are trimmed, then everything up to and including the last slash is kept
        // and the new name appended. For example, "in/a.txt" with "new.txt" gives "in/new.txt",
        // and "a.txt" with no slash gives "new.txt".
        var newPath = trimmed[..(trimmed.LastIndexOf('/') + 1)] + newName;

        await using var client = await Connect(cancellationToken);
        await client.Rename(relativePath, newPath, cancellationToken);
        return await GetObject(client, newPath, cancellationToken);
    }

    public async Task<FtpObject> Upload(Stream stream, string remotePath, CancellationToken cancellationToken = default)
    {
        await using var client = await Connect(cancellationToken);
        // Overwrite replaces an existing remote file, and true creates missing remote directories.
        // Only Failed is treated as an error; any other status goes on to the lookup on the same
        // connection.
        var status = await client.UploadStream(stream, remotePath, FtpRemoteExists.Overwrite, true, null, cancellationToken);
        if (status is FtpStatus.Failed)
        {
            throw new FtpException($"Upload of {remotePath} failed");
        }

        return await GetObject(client, remotePath, cancellationToken);
    }

    /// <summary>
    /// The content is copied to a temp file that is deleted when the returned stream is closed, so
    /// the stream can seek and outlives the connection.
    /// </summary>
    public async Task<Stream> Download(string relativePath, CancellationToken cancellationToken = default)
    {
        // Path.GetTempFileName creates an empty file, which FileMode.Create reopens. DeleteOnClose
        // removes that file when the stream is disposed.
        var content = new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 81920,
                                     FileOptions.DeleteOnClose | FileOptions.Asynchronous);
        try
        {
            await using var client = await Connect(cancellationToken);
            if (!await client.DownloadStream(content, relativePath, 0, null, cancellationToken))
            {
                throw new FtpException($"Download of {relativePath} failed");
            }

            content.Position = 0;
            return content;
        }
        catch
        {
            // On any failure the temp stream is disposed, which also deletes its file, before the
            // exception is rethrown.
            await content.DisposeAsync();
            throw;
        }
    }

    private async Task<AsyncFtpClient> Connect(CancellationToken cancellationToken)
    {
        var client = new AsyncFtpClient(_host, _credential, _port, new FtpConfig { EncryptionMode = FtpEncryptionMode.Auto });
        try
        {
            await client.Connect(cancellationToken);
            return client;
        }
        catch
        {
            // A client whose connect failed is disposed here, because no caller ever receives it
            // to dispose.
            await client.DisposeAsync();
            throw;
        }
    }

    private static async Task<FtpObject> GetObject(AsyncFtpClient client, string objectPath, CancellationToken cancellationToken)
    {
        // true asks for the modification time as well, which the fingerprint uses. A null result
        // is raised as FileNotFoundException carrying the path.
        var item = await client.GetObjectInfo(objectPath, true, cancellationToken)
                   ?? throw new FileNotFoundException($"FTP object {objectPath} was not found", objectPath);
        return ToFtpObject(item);
    }

    /// <summary>
    /// FTP has no common content hash, so Hash is a SHA-256 over path, size and modification time:
    /// it changes whenever the server reports the object as changed.
    /// </summary>
    internal static FtpObject ToFtpObject(FtpListItem item)
    {
        // Modified is normalized to UTC in round-trip format, so the same moment always yields the
        // same text. For example, path "/in/a.txt" with size 10 gives "/in/a.txt|10|" followed by
        // that time. Its SHA-256 is written as uppercase hex, and folders are hashed the same way.
        var fingerprint = $"{item.FullName}|{item.Size}|{item.Modified.ToUniversalTime():O}";
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(fingerprint)));

        return new FtpObject(item.Name, item.FullName, item.Size, item.Modified, item.Created, hash,
                             item.Type is FtpObjectType.Directory ? ObjectTypeStat.Folder : ObjectTypeStat.File);
    }
}
