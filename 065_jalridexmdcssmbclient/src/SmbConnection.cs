/*
 * Wraps one SMBLibrary SMB2 session for SmbClient. Open connects, logs on and connects the tree,
 * undoing finished steps and throwing SmbException if any step fails. Every other method gets a
 * handle through the private Open, does a single job and releases the handle in finally. Check
 * turns any status other than success into SmbException.
 */
using System.Net;
using SMBLibrary;
using SMBLibrary.Client;
using FileAttributes = SMBLibrary.FileAttributes;

namespace jalridex.mdcs.smb.client;

/// <summary>
/// One logged-on SMB2 session with the share connected; each call opens and closes its own handle.
/// </summary>
internal sealed class SmbConnection : IDisposable
{
    private readonly SMB2Client _client;
    private readonly ISMBFileStore _fileStore;

    private SmbConnection(SMB2Client client, ISMBFileStore fileStore)
    {
        _client = client;
        _fileStore = fileStore;
    }

    public static SmbConnection Open(SmbShare share)
    {
        var client = new SMB2Client();
        // An IP literal connects by address and anything else by host name, both over direct TCP.
        var connected = IPAddress.TryParse(share.Server, out var address)
            ? client.Connect(address, SMBTransportType.DirectTCPTransport)
            : client.Connect(share.Server, SMBTransportType.DirectTCPTransport);
        if (!connected)
            throw new SmbException($"Unable to connect to SMB server {share.Server}");

        var status = client.Login(share.Domain, share.User, share.Password);
        if (status == NTStatus.STATUS_SUCCESS)
        {
            var fileStore = client.TreeConnect(share.ShareName, out status);
            if (status == NTStatus.STATUS_SUCCESS)
                return new SmbConnection(client, fileStore);
            // A failed tree connect logs off first. Both failure paths then disconnect and throw
            // with the last failing status.
            client.Logoff();
        }

        client.Disconnect();
        throw new SmbException($"Unable to open share {share.ShareName} on {share.Server} as {share.User}", status);
    }

    public List<FileDirectoryInformation> ListDirectory(string path)
    {
        var handle = Open(path, AccessMask.GENERIC_READ, CreateDisposition.FILE_OPEN, CreateOptions.FILE_DIRECTORY_FILE);
        try
        {
            var status = _fileStore.QueryDirectory(out var entries, handle, "*", FileInformationClass.FileDirectoryInformation);
            // STATUS_NO_MORE_FILES is accepted, so an empty folder lists as empty instead of
            // failing.
            if (status != NTStatus.STATUS_SUCCESS && status != NTStatus.STATUS_NO_MORE_FILES)
                throw new SmbException($"Unable to list {path}", status);
            // The . and .. entries are dropped so callers see only real children.
            return entries.OfType<FileDirectoryInformation>().Where(e => e.FileName is not "." and not "..").ToList();
        }
        finally
        {
            _fileStore.CloseFile(handle);
        }
    }

    public FileNetworkOpenInformation GetInformation(string path)
    {
        // No create options are passed, so the handle opens files and folders alike. SmbClient's
        // ToSmbFile rejects folders afterwards.
        var handle = Open(path, AccessMask.GENERIC_READ, CreateDisposition.FILE_OPEN, 0);
        try
        {
            Check(_fileStore.GetFileInformation(out var information, handle, FileInformationClass.FileNetworkOpenInformation), $"Unable to read {path}");
            return (FileNetworkOpenInformation)information;
        }
        finally
        {
            _fileStore.CloseFile(handle);
        }
    }

    public void Read(string path, Stream destination)
    {
        var handle = Open(path, AccessMask.GENERIC_READ, CreateDisposition.FILE_OPEN, CreateOptions.FILE_NON_DIRECTORY_FILE);
        try
        {
            long offset = 0;
            while (true)
            {
                // Chunk size follows the server's MaxReadSize, and the offset advances by what
                // actually came back. With a maximum of 65536 and a 100000-byte file, the reads
                // return 65536 bytes, then 34464, and then end of file stops the loop.
                var status = _fileStore.ReadFile(out var data, handle, offset, (int)_client.MaxReadSize);
                if (status == NTStatus.STATUS_END_OF_FILE || (status == NTStatus.STATUS_SUCCESS && data.Length == 0))
                    return;
                Check(status, $"Unable to read {path}");
                destination.Write(data, 0, data.Length);
                offset += data.Length;
            }
        }
        finally
        {
            _fileStore.CloseFile(handle);
        }
    }

    public void Write(string path, Stream source)
    {
        // Backslashes become slashes so Path.GetDirectoryName splits the path on any platform.
        // a\b\c.txt gives a\b, while c.txt gives an empty folder and nothing is created.
        var folder = Path.GetDirectoryName(path.Replace('\\', '/'))?.Replace('/', '\\') ?? string.Empty;
        CreateFolders(folder);
        // FILE_OVERWRITE_IF truncates an existing file or creates a new one.
        var handle = Open(path, AccessMask.GENERIC_WRITE, CreateDisposition.FILE_OVERWRITE_IF, CreateOptions.FILE_NON_DIRECTORY_FILE);
        try
        {
            var buffer = new byte[_client.MaxWriteSize];
            long offset = 0;
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                Check(_fileStore.WriteFile(out var written, handle, offset, buffer[..read]), $"Unable to write {path}");
                offset += written;
            }
        }
        finally
        {
            _fileStore.CloseFile(handle);
        }
    }

    /// <summary>
    /// Setting delete-pending removes the file once SetInformation closes the handle.
    /// </summary>
    public void Delete(string path) =>
        SetInformation(path, new FileDispositionInformation { DeletePending = true }, $"Unable to delete {path}");

    /// <summary>
    /// Same as Delete, except the handle is opened as a directory, and the server refuses a folder
    /// that is not empty.
    /// </summary>
    public void DeleteFolder(string path) =>
        SetInformation(path, new FileDispositionInformation { DeletePending = true }, $"Unable to delete {path}", CreateOptions.FILE_DIRECTORY_FILE);

    /// <summary>
    /// ReplaceIfExists is false, so an existing item at newPath makes the rename fail.
    /// </summary>
    public void Rename(string path, string newPath) =>
        SetInformation(path, new FileRenameInformationType2 { FileName = newPath, ReplaceIfExists = false }, $"Unable to rename {path} to {newPath}");

    public void Dispose()
    {
        // Tears down in the reverse order of Open: the tree first, then the logon, then the
        // transport.
        _fileStore.Disconnect();
        _client.Logoff();
        _client.Disconnect();
    }

    private void CreateFolders(string folder)
    {
        var path = string.Empty;
        foreach (var segment in folder.Split('\\', StringSplitOptions.RemoveEmptyEntries))
        {
            path = SmbShare.Combine(path, segment);
            // FILE_OPEN_IF creates each missing level and only opens the ones that exist. For a\b
            // it handles a first, then a\b.
            _fileStore.CloseFile(Open(path, AccessMask.GENERIC_READ, CreateDisposition.FILE_OPEN_IF, CreateOptions.FILE_DIRECTORY_FILE));
        }
    }

    private void SetInformation(string path, FileInformation information, string error, CreateOptions options = CreateOptions.FILE_NON_DIRECTORY_FILE)
    {
        var handle = Open(path, AccessMask.GENERIC_READ | AccessMask.DELETE, CreateDisposition.FILE_OPEN, options);
        try
        {
            Check(_fileStore.SetFileInformation(handle, information), error);
        }
        finally
        {
            _fileStore.CloseFile(handle);
        }
    }

    private object Open(string path, AccessMask access, CreateDisposition disposition, CreateOptions options)
    {
        // SYNCHRONIZE and synchronous I/O are always added. The share mode lets other clients
        // read, write and delete the same file while the handle is open.
        var status = _fileStore.CreateFile(out var handle, out _, path, access | AccessMask.SYNCHRONIZE, FileAttributes.Normal,
            ShareAccess.Read | ShareAccess.Write | ShareAccess.Delete, disposition, options | CreateOptions.FILE_SYNCHRONOUS_IO_ALERT, null);
        Check(status, $"Unable to open {path}");
        return handle;
    }

    private static void Check(NTStatus status, string message)
    {
        if (status != NTStatus.STATUS_SUCCESS)
            throw new SmbException(message, status);
    }
}
