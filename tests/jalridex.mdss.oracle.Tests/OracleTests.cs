/*
 * Checks two Oracle SDK helpers: a folder location containing a dot or dot-dot path segment is
 * flagged illegal while dots inside a name are not, and a PEM RSA private key string is parsed
 * into a private signing key with the same modulus and private exponent.
 */
using System.Security.Cryptography;
using jalridex.mdss.oracle;
using Xunit;

namespace jalridex.mdss.oracle.Tests;

public class OracleTests
{
    [Theory]
    [InlineData("reports/./2024", true)]
    [InlineData("../reports", true)]
    [InlineData("reports/2024.q1", false)]
    [InlineData(null, false)]
    public void FolderLocationWithDotSegmentIsIllegal(string? folder, bool illegal)
    {
        var source = new OracleSdkSourceMessage { BucketName = "bucket", FolderLocation = folder! };

        Assert.Equal(illegal, source.IsFolderLocationIllegal());
    }

    [Fact]
    public void PemPrivateKeyBecomesTheSigningKey()
    {
        using var rsa = RSA.Create(2048);
        var expected = rsa.ExportParameters(true);

        var key = new StringBasedPrivateKeySupplier(rsa.ExportRSAPrivateKeyPem()).GetKey();

        Assert.True(key.IsPrivate);
        Assert.Equal(expected.Modulus, key.Modulus.ToByteArrayUnsigned());
        // BigInteger(1, ...) reads D as a positive big-endian number, the form the key holds its
        // exponent in.
        Assert.Equal(new Org.BouncyCastle.Math.BigInteger(1, expected.D), key.Exponent);
    }
}
