/*
 * Exposes one SMB share as discovery and file operations. Each call goes through Run, which
 * executes the blocking SMBLibrary work under the retry policy. Per-call operations use the Run
 * overload that opens and disposes a fresh SmbConnection inside every attempt, so a retry never
 * reuses a broken session. Walk instead shares one lazily opened session across a breadth-first
 * folder walk. Every entry becomes an SmbFile through ToSmbFile, which fixes its name, UTC times
 * and change hash.
 */
using System.Runtime.CompilerServices;
using jalridex.mdcs.common;
using Polly;
using SMBLibrary;

namespace jalridex.mdcs.smb.client;

/// <summary>
/// SMB2 calls under the retry policy. A single-file call logs on for that call; a discovery keeps
/// one session for the whole walk and logs on again when a listing fails.
/// </summary>
internal sealed class SmbClient : ISmbDiscoveryClient, ISmbFileClient
{
    private readonly SmbShare _share;
    private readonly IAsyncPolicy _retryPolicy;
    private readonly IFileApi _fileApi;

    public SmbClient(SmbShare share, IAsyncPolicy retryPolicy, IFileApi fileApi)
    {
        _share = share;
        _retryPolicy = retryPolicy;
        _fileApi = fileApi;
    }

    /// <summary>
    /// A failure to open or list the root turns into false only when the SmbException carries a
    /// Status. One without a Status, such as a failure wrapped by Run, still propagates.
    /// </summary>
    public async Task<bool> TestShare(CancellationToken cancellationToken = default)
    {
        try
        {
            return await Run("TestShare", connection => connection.ListDirectory(_share.RootFolder) is not null, cancellationToken).ConfigureAwait(false);
        }
        catch (SmbException e) when (e.Status is not null)
        {
            return false;
        }
    }

    public Task<SmbFile> DiscoverSingleFile(string filePath, CancellationToken cancellationToken = default) => GetFile(filePath, cancellationToken);

    public IAsyncEnumerable<SmbFile> Discover(CancellationToken cancellationToken = default) => Walk(_ => true, cancellationToken);

    /// <summary>
    /// Keeps a file that was modified or created on or after startDate. The file dates are UTC and
    /// DateTime comparison ignores Kind, so startDate must be given in UTC.
    /// </summary>
    public IAsyncEnumerable<SmbFile> DiscoverSinceDate(DateTime startDate, CancellationToken cancellationToken = default) =>
        Walk(file => file.LastModifiedDate >= startDate || file.CreatedDate >= startDate, cancellationToken);

    public Task<SmbFile> GetFile(string filePath, CancellationToken cancellationToken = default)
    {
        var path = _share.ToSharePath(filePath);
        return Run($"GetFile {path}", connection => ToSmbFile(path, connection.GetInformation(path)), cancellationToken);
    }

    public async Task<Stream> GetStream(string filePath, CancellationToken cancellationToken = default)
    {
        var path = _share.ToSharePath(filePath);
        // The download lands in a temp file first, so the returned stream no longer depends on the
        // SMB session.
        var tempFile = _fileApi.CreateTempFile();
        try
        {
            await Run($"GetStream {path}", connection =>
            {
                // FileMode.Create truncates the temp file on every attempt, so a retry after a
                // partial read starts again from an empty file.
                using var file = _fileApi.CreateFileStream(tempFile, FileMode.Create, FileAccess.Write);
                connection.Read(path, file);
                return true;
            }, cancellationToken).ConfigureAwait(false);
            return _fileApi.CreateRemovableFileStream(tempFile, FileMode.Open, FileAccess.Read);
        }
        catch
        {
            _fileApi.SafeDelete(tempFile);
            throw;
        }
    }

    public Task<SmbFile> UploadFile(string filePath, Stream content, CancellationToken cancellationToken = default)
    {
        var path = _share.ToSharePath(filePath);
        return Run($"UploadFile {path}", connection =>
        {
            // Rewinding inside the attempt makes every retry resend a seekable stream from its
            // start.
            if (content.CanSeek) content.Position = 0;
            connection.Write(path, content);
            return ToSmbFile(path, connection.GetInformation(path));
        }, cancellationToken);
    }

    public Task DeleteFile(string filePath, CancellationToken cancellationToken = default)
    {
        var path = _share.ToSharePath(filePath);
        return Run($"DeleteFile {path}", connection =>
        {
            connection.Delete(path);
            return true;
        }, cancellationToken);
    }

    public Task<SmbFile> RenameFile(string filePath, string newFileName, CancellationToken cancellationToken = default)
    {
        var path = _share.ToSharePath(filePath);
        // The new name stays in the same folder. For docs\a.txt renamed to b.txt, the folder part
        // docs is combined with b.txt. A path without a backslash uses an empty folder.
        var separator = path.LastIndexOf('\\');
        var newPath = SmbShare.Combine(separator < 0 ? string.Empty : path[..separator], newFileName);
        return Run($"RenameFile {path}", connection =>
        {
            connection.Rename(path, newPath);
            return ToSmbFile(newPath, connection.GetInformation(newPath));
        }, cancellationToken);
    }

    public Task<bool> DeleteEmptyFolder(string folderPath, CancellationToken cancellationToken = default)
    {
        var path = _share.ToSharePath(folderPath);
        return Run($"DeleteEmptyFolder {path}", connection =>
        {
            // Any remaining child, whether file or subfolder, makes this return false without
            // deleting anything.
            if (connection.ListDirectory(path).Count > 0)
                return false;
            connection.DeleteFolder(path);
            return true;
        }, cancellationToken);
    }

    private async IAsyncEnumerable<SmbFile> Walk(Func<SmbFile, bool> include, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        SmbConnection? session = null;
        try
        {
            // The queue gives breadth-first order: a folder's files are yielded before any of its
            // subfolders is listed.
            var folders = new Queue<string>([_share.RootFolder]);
            while (folders.TryDequeue(out var folder))
            {
                var entries = await Run($"ListDirectory {folder}", () =>
                {
                    try
                    {
                        return (session ??= SmbConnection.Open(_share)).ListDirectory(folder);
                    }
                    catch
                    {
                        // Dropping the failed session makes the next attempt under the policy log
                        // on again instead of reusing the broken one.
                        session?.Dispose();
                        session = null;
                        throw;
                    }
                }, cancellationToken).ConfigureAwait(false);

                foreach (var entry in entries)
                {
                    var path = SmbShare.Combine(folder, entry.FileName);
                    if ((entry.FileAttributes & SMBLibrary.FileAttributes.Directory) != 0)
                    {
                        folders.Enqueue(path);
                        continue;
                    }

                    var file = ToSmbFile(path, entry.EndOfFile, entry.CreationTime, entry.LastWriteTime, entry.LastAccessTime);
                    if (include(file))
                        yield return file;
                }
            }
        }
        finally
        {
            // Runs when the walk finishes, when it throws, or when the caller stops enumerating
            // early, so the shared session is always released.
            session?.Dispose();
        }
    }

    private Task<T> Run<T>(string operation, Func<SmbConnection, T> action, CancellationToken cancellationToken) =>
        Run(operation, () =>
        {
            using var connection = SmbConnection.Open(_share);
            return action(connection);
        }, cancellationToken);

    /// <summary>
    /// The blocking SMB call runs on the thread pool. Failures other than SmbException are thrown
    /// as SmbException after the last retry; a cancellation asked for by the caller passes unwrapped.
    /// </summary>
    private async Task<T> Run<T>(string operation, Func<T> action, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            // Task.Run receives the policy's token, not the caller's. The operation key names both
            // the call and the share for the retry context.
            return await _retryPolicy.ExecuteAsync((_, token) => Task.Run(action, token),
                new RequestContext { OperationKey = $"{operation} on {_share.Server}\\{_share.ShareName}" }.ToPollyContext(), cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception e) when (e is not SmbException && (e is not OperationCanceledException || !cancellationToken.IsCancellationRequested))
        {
            // An OperationCanceledException is wrapped as well when the caller's token is not
            // cancelled, for example one raised through the policy's own token. The null passed
            // here means TestShare does not turn it into false.
            throw new SmbException($"{operation} on {_share.Server}\\{_share.ShareName} failed", null, e);
        }
    }

    /// <summary>
    /// Metadata of a folder is refused with STATUS_FILE_IS_A_DIRECTORY. Missing times fall back to
    /// DateTime.MinValue before conversion.
    /// </summary>
    private static SmbFile ToSmbFile(string path, FileNetworkOpenInformation information) => information.IsDirectory
        ? throw new SmbException($"{path} is a folder", NTStatus.STATUS_FILE_IS_A_DIRECTORY)
        : ToSmbFile(path, information.EndOfFile, information.CreationTime ?? default, information.LastWriteTime ?? default,
            information.LastAccessTime ?? default);

    /// <summary>
    /// Name is the text after the last backslash, or the whole path when there is none, so
    /// docs\a.txt gives a.txt. The hash covers the path, the size and the UTC last write time.
    /// Renaming, resizing or rewriting a file changes the hash, while its created or accessed times
    /// do not.
    /// </summary>
    private static SmbFile ToSmbFile(string path, long size, DateTime created, DateTime lastWrite, DateTime lastAccess) => new()
    {
        Name = path[(path.LastIndexOf('\\') + 1)..],
        Path = path,
        Size = size,
        Hash = HashingHelper.CreateHash($"{path}|{size}|{lastWrite.ToUniversalTime():O}"),
        CreatedDate = created.ToUniversalTime(),
        LastModifiedDate = lastWrite.ToUniversalTime(),
        LastAccessTime = lastAccess.ToUniversalTime()
    };
}
