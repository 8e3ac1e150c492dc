namespace jalridex.mdcs.smb.client;

/// <summary>
/// Reads and changes single files; paths are relative to the share root. Failures throw SmbException.
/// </summary>
public interface ISmbFileClient
{
    Task<SmbFile> GetFile(string filePath, CancellationToken cancellationToken = default);

    /// <summary>The content, buffered in a local temporary file that is deleted when the stream is closed.</summary>
    Task<Stream> GetStream(string filePath, CancellationToken cancellationToken = default);

    /// <summary>Writes the content, replacing a file of that name and creating missing folders.</summary>
    Task<SmbFile> UploadFile(string filePath, Stream content, CancellationToken cancellationToken = default);

    Task DeleteFile(string filePath, CancellationToken cancellationToken = default);

    /// <summary>Renames the file within its folder and returns it under the new name.</summary>
    Task<SmbFile> RenameFile(string filePath, string newFileName, CancellationToken cancellationToken = default);

    /// <summary>Deletes the folder when it holds nothing; a folder that holds something is kept and false returned.</summary>
    Task<bool> DeleteEmptyFolder(string folderPath, CancellationToken cancellationToken = default);
}
