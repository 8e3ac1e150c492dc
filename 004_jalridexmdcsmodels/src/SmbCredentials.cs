/*
 * SMB share credentials: user, password and server, all settable strings.
 */
namespace jalridex.mdcs.models;

public sealed class SmbCredentials : StorageCredentials
{
    public string User { get; set; }

    public string Password { get; set; }

    public string Server { get; set; }
}
