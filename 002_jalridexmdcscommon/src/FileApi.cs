using Serilog;

namespace jalridex.mdcs.common;

public interface IFileApi
{
    string CreateTempFile();
    string CreateTempFileWithName(string fileName);
    FileStream CreateFileStream(string path, FileMode fileMode, FileAccess fileAccess);
    FileStream CreateRemovableFileStream(string path, FileMode fileMode, FileAccess fileAccess);
    bool SafeDelete(string path);
}

/// <summary>
/// Local temporary files for objects that have to be buffered on disk.
/// </summary>
public sealed class FileApi : IFileApi
{
    /// <summary>
    /// Creates an empty file with a unique name in the temp folder and returns its path.
    /// </summary>
    public string CreateTempFile() => Path.GetTempFileName();

    /// <summary>
    /// Creates an empty file under the given name (only its file-name part is used) in the temp
    /// folder and returns its path.
    /// </summary>
    public string CreateTempFileWithName(string fileName)
    {
        var path = Path.Combine(Path.GetTempPath(), Path.GetFileName(fileName));
        File.Create(path).Dispose();
        return path;
    }

    public FileStream CreateFileStream(string path, FileMode fileMode, FileAccess fileAccess) =>
        new(path, fileMode, fileAccess);

    /// <summary>
    /// The file is deleted when the stream is closed.
    /// </summary>
    public FileStream CreateRemovableFileStream(string path, FileMode fileMode, FileAccess fileAccess) =>
        new(path, fileMode, fileAccess, FileShare.Read, 4096, FileOptions.DeleteOnClose);

    /// <summary>
    /// Deletes the file if it exists; failures are logged and give false instead of throwing.
    /// </summary>
    public bool SafeDelete(string path)
    {
        try
        {
            if (File.Exists(path))
                File.Delete(path);
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException)
        {
            Log.Warning(e, "Unable to delete local temporary file {Path}", path);
            return false;
        }
    }
}
