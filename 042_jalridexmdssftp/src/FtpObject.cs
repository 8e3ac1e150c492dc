/*
 * Positional record holding an entry's name, path, size, timestamps, hash and type, compared by
 * value across all seven.
 */
using System;

namespace jalridex.mdss.ftp
{
    public sealed record FtpObject(string Name, string AbsolutePath, long Size, DateTime LastModified, DateTime CreatedDate, string Hash, ObjectTypeStat ObjectTypeStat);
}
