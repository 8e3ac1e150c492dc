/*
 * Declares the asynchronous contract for remote FTP work: checking connectivity, listing,
 * fetching, deleting, renaming, uploading and downloading objects, each with an optional
 * cancellation token.
 */
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Security.Cryptography;
using FluentFTP;
using FluentFTP.Client.BaseClient;
using FluentFTP.Exceptions;
using jalridex.mdcs.common;

namespace jalridex.mdss.ftp;


public interface IFtpService
{
    Task<bool> ValidateConnection(CancellationToken cancellationToken = default);
    Task<bool> ValidateConnectionWithFolder(string folderPath, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns an async stream, so callers can read a listing item by item with await foreach.
    /// </summary>
    IAsyncEnumerable<FtpObject> GetObjects(string directoryPath, CancellationToken cancellationToken = default);

    Task<FtpObject> GetObject(string objectPath, CancellationToken cancellationToken = default);

    Task Delete(string relativePath, CancellationToken cancellationToken = default);

    Task<FtpObject> Rename(string relativePath, string newName, CancellationToken cancellationToken = default);

    Task<FtpObject> Upload(Stream stream, string remotePath, CancellationToken cancellationToken = default);

    Task<Stream> Download(string relativePath, CancellationToken cancellationToken = default);
}


/// <summary>
/// Distinguishes files from folders.
/// </summary>
public enum ObjectTypeStat
{
    File,
    Folder,
}
