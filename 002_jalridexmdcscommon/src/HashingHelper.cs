using System.Security.Cryptography;
using System.Text;

namespace jalridex.mdcs.common;

public static class HashingHelper
{
    /// <summary>
    /// Lower-case hex digest of the UTF-8 text.
    /// </summary>
    public static string CreateHash(string value, HashingAlgorithm algorithm = HashingAlgorithm.MD5)
    {
        var bytes = Encoding.UTF8.GetBytes(value);
        var hash = algorithm switch
        {
            HashingAlgorithm.Sha256 => SHA256.HashData(bytes),
            HashingAlgorithm.Sha512 => SHA512.HashData(bytes),
            HashingAlgorithm.MD5 => MD5.HashData(bytes),
            _ => throw new ArgumentOutOfRangeException(nameof(algorithm), algorithm, null)
        };
        return Convert.ToHexStringLower(hash);
    }
}

public static class ObjectIdentityHashingHelper
{
    /// <summary>
    /// SHA-256 over the parts in their order; each part is length-prefixed so that ["ab", "c"]
    /// and ["a", "bc"] differ. A null part counts as empty.
    /// </summary>
    public static string CreateHash(IEnumerable<string?> parts)
    {
        var builder = new StringBuilder();
        foreach (var part in parts)
            builder.Append((part ?? string.Empty).Length).Append(':').Append(part);

        return HashingHelper.CreateHash(builder.ToString(), HashingAlgorithm.Sha256);
    }
}
