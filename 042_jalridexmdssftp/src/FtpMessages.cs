using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.ftp;

[Serializable]
[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
public sealed class FtpCredentialsMessage
{
    public required string Host { get; set; }
    /// <summary>
    /// Text, as the factory takes it; empty means the standard FTP port.
    /// </summary>
    public string Port { get; set; }
    public string User { get; set; }
    public string Secret { get; set; }
}

[Serializable]
[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
public sealed class FtpSourceMessage
{
    public string? FolderPath { get; set; }
}
