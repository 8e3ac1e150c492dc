/*
 * Gives the OCI SDK an RSA private key from PEM text: each GetKey call imports the PEM with .NET
 * RSA, exports the private parameters, and rebuilds a BouncyCastle private key.
 */
using System.Security.Cryptography;
using Oci.Common.Auth;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;

namespace jalridex.mdss.oracle;

public sealed class StringBasedPrivateKeySupplier(string privateKeyContent)
    : ISupplier<RsaKeyParameters>
{
    public RsaKeyParameters GetKey()
    {
        using var rsa = RSA.Create();
        rsa.ImportFromPem(privateKeyContent);
        var parameters = rsa.ExportParameters(true);

        // Sign 1 makes the big-endian byte arrays read as positive numbers; only the modulus and
        // private exponent are carried over.
        var modulus = new BigInteger(1, parameters.Modulus!);
        var privateExponent = new BigInteger(1, parameters.D!);

        return new RsaKeyParameters(true, modulus, privateExponent);
    }
}
