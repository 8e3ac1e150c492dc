using SMBLibrary;

namespace jalridex.mdcs.smb.client;

/// <summary>
/// A failed SMB call. Status is the server's answer; null when the server could not be reached or
/// the connection broke.
/// </summary>
public sealed class SmbException : Exception
{
    public SmbException(string message, NTStatus? status = null, Exception? innerException = null)
        : base(status is null ? message : $"{message}: {status}", innerException)
    {
        Status = status;
    }

    public NTStatus? Status { get; }
}
