/*
 * Unit tests for helpers in the common library: AES encryption of text and streams, parsing of
 * enums, bools and JSON type markers, path and name validation, certificate validation settings,
 * log aggregation and process error formatting. Most tests are pure calls with fixed inputs. Two
 * of them change process environment variables and restore them in finally.
 */
using System.Net.Security;
using System.Security.Cryptography;
using System.Text.Json;
using jalridex.mdcs.common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace jalridex.mdcs.common.Tests;

public class ManagedAesTests
{
    [Fact]
    public void EncryptedTextDecryptsWithTheSameKeyOnly()
    {
        var factory = new ManagedAesFactory();
        // Decryption uses a separate instance built from the same key text, so only the key links
        // the two; a different key must throw a CryptographicException rather than return some
        // other text.
        var cipherText = factory.CreateManagedAes("key-one").EncryptUtf8ToBase64("secret ü");

        Assert.NotEqual("secret ü", cipherText);
        Assert.Equal("secret ü", factory.CreateManagedAes("key-one").DecryptUtf8FromBase64(cipherText));
        Assert.ThrowsAny<CryptographicException>(() => factory.CreateManagedAes("key-two").DecryptUtf8FromBase64(cipherText));
    }

    [Fact]
    public void StreamEncryptionRoundTrips()
    {
        var aes = new ManagedAesFactory().CreateManagedAes("stream-key");
        // 100,000 random bytes, far more than one 16-byte AES block, so both streams are read
        // across many blocks.
        var plain = new byte[100_000];
        Random.Shared.NextBytes(plain);

        using var encrypted = new MemoryStream();
        using (var cryptoStream = aes.EncryptStream(new MemoryStream(plain), out var cleanup))
        {
            cryptoStream.CopyTo(encrypted);
            cleanup();
        }

        // Rewinds so that decryption reads the ciphertext from its start.
        encrypted.Position = 0;
        using var decrypted = new MemoryStream();
        using (var plainStream = aes.DecryptStream(encrypted, out var cleanupDecrypt))
        {
            plainStream.CopyTo(decrypted);
            cleanupDecrypt();
        }

        Assert.Equal(plain, decrypted.ToArray());
    }
}

public class ParserTests
{
    public enum Color { Red = 1, Blue = 2 }

    /// <summary>
    /// Names match without regard to case; numeric text such as 99 is refused even though
    /// Enum.TryParse would accept it, and the out value is default whenever parsing fails.
    /// </summary>
    [Theory]
    [InlineData("blue", true, Color.Blue)]
    [InlineData("99", false, default(Color))]
    [InlineData("green", false, default(Color))]
    public void EnumParserAcceptsOnlyDefinedNamesIgnoringCase(string text, bool expected, Color expectedValue)
    {
        Assert.Equal(expected, EnumParser.TryParse(text, out Color value));
        Assert.Equal(expectedValue, value);
    }

    [Fact]
    public void EnumParserConvertsByNumberAndRejectsMissingValues()
    {
        // Conversion goes by the underlying number: Tuesday is 2, which is Blue, while Friday is
        // 5, which Color doesn't define, so that call throws.
        Assert.Equal(Color.Blue, EnumParser.Convert<Color, DayOfWeek>(DayOfWeek.Tuesday));
        Assert.Throws<ArgumentOutOfRangeException>(() => EnumParser.Convert<Color, DayOfWeek>(DayOfWeek.Friday));
    }

    [Fact]
    public void GenericParserGivesDefaultForUndefinedNumbers()
    {
        Assert.Equal(Color.Red, GenericParser.ParseToEnum<Color>("Red"));
        // "7" is numeric but not a defined member, so the result is default (0, which has no name
        // in Color).
        Assert.Equal(default, GenericParser.ParseToEnum<Color>("7"));
    }

    /// <summary>
    /// Text is trimmed and read regardless of case; anything that isn't a bool, such as yes, gives
    /// false instead of an error.
    /// </summary>
    [Theory]
    [InlineData("True", true)]
    [InlineData(" false ", false)]
    [InlineData("yes", false)]
    public void ParseToBoolReadsBoolTextAndTreatsOtherTextAsFalse(string value, bool expected)
    {
        Assert.Equal(expected, value.ParseToBool("SOME_VARIABLE"));
    }

    [Fact]
    public void ReplaceTypesRewritesKnownTypeMarkersOfArrayItems()
    {
        var storages = JArray.Parse("""[{"$type":"Old.A, Old"},{"$type":"Other, X"}]""");

        // Only $type values found as dictionary keys are rewritten; all others are left as they
        // are.
        JObjectParser.ReplaceTypes(storages, new Dictionary<string, string> { ["Old.A, Old"] = "New.A, New" });

        Assert.Equal("New.A, New", storages[0]["$type"]!.Value<string>());
        Assert.Equal("Other, X", storages[1]["$type"]!.Value<string>());
    }
}

public class ValidatorTests
{
    [Theory]
    [InlineData("report.pdf", true)]
    [InlineData("a:b.txt", false)]
    [InlineData("dir/file", false)]
    [InlineData(" ", false)]
    public void FileNamesWithCharactersInvalidOnAnySystemAreRejected(string name, bool expected)
    {
        Assert.Equal(expected, PathHelper.IsFileNameValid(name));
    }

    [Fact]
    public void PrefixPathAddsThePrefixOnceAndUsesTheSeparator()
    {
        // A backslash becomes the given separator, a path that already starts with the prefix in
        // any case is not prefixed again, and a pipe separator raises ArgumentOutOfRangeException.
        Assert.Equal("root/sub/file", PathHelper.PrefixPath("root", "sub\\file", '/'));
        Assert.Equal("ROOT/sub", PathHelper.PrefixPath("root", "ROOT/sub", '/'));
        Assert.Throws<ArgumentOutOfRangeException>(() => PathHelper.PrefixPath("root", "sub", '|'));
    }

    [Fact]
    public void RemoveSubPathCutsUpToTheFirstMatch()
    {
        // Everything up to and including the first data segment is dropped; when the segment isn't
        // found, only the leading slash is removed.
        Assert.Equal("y/f", PathHelper.RemoveSubPath("x/data/y/f", "data"));
        Assert.Equal("x/f", PathHelper.RemoveSubPath("/x/f", "missing"));
    }

    [Fact]
    public void IgnoringChainErrorsStillRejectsACertificateForAnotherHost()
    {
        // IgnoreChainErrors forgives chain errors alone; adding a name mismatch must still fail
        // the check.
        Environment.SetEnvironmentVariable("MD_CORE_CERTIFICATE_VALIDATION", "IgnoreChainErrors");
        try
        {
            var validate = new CertificateValidationHandler().ServerCertificateCustomValidationCallback!;

            Assert.True(validate(new HttpRequestMessage(), null, null, SslPolicyErrors.RemoteCertificateChainErrors));
            Assert.False(validate(new HttpRequestMessage(), null, null,
                SslPolicyErrors.RemoteCertificateChainErrors | SslPolicyErrors.RemoteCertificateNameMismatch));
        }
        finally
        {
            Environment.SetEnvironmentVariable("MD_CORE_CERTIFICATE_VALIDATION", null);
        }
    }

    [Fact]
    public void ExtensionIsReturnedWithoutTheDot()
    {
        // Only the last extension counts, so tar.gz gives gz, and a name with no dot gives an
        // empty string.
        Assert.Equal("gz", PathHelper.GetExtensionWithoutDot("a/b.tar.gz"));
        Assert.Equal(string.Empty, PathHelper.GetExtensionWithoutDot("README"));
    }

    [Theory]
    [InlineData("MDCS", true)]
    [InlineData("my.db", false)]
    [InlineData("a$b", false)]
    [InlineData("", false)]
    public void MongoDbNamesFollowServerRules(string name, bool expected)
    {
        Assert.Equal(expected, MongoDbNameValidator.IsValidMongoDbName(name));
    }

    [Fact]
    public void MongoDbNameLimitIsCountedInUtf8Bytes()
    {
        // 63 ASCII characters are 63 bytes and pass, while 32 'é' characters are 64 UTF-8 bytes
        // and fail, so the limit is counted in bytes, not characters.
        Assert.True(MongoDbNameValidator.IsValidMongoDbName(new string('a', 63)));
        Assert.False(MongoDbNameValidator.IsValidMongoDbName(new string('é', 32)));
    }
}

public class LoggingTests
{
    [Fact]
    public void AggregatorLogsFirstTimeAndThenOnlyChangedValues()
    {
        using var factory = new LogAggregatorFactory();
        var aggregator = factory.CreateLogAggregator("tests");

        // A key's first value is logged, and repeating it or passing no value is not. A changed
        // value is logged again. Reset makes the aggregator forget the key.
        Assert.True(aggregator.ShouldLog("key", "a"));
        Assert.False(aggregator.ShouldLog("key", "a"));
        Assert.False(aggregator.ShouldLog("key"));
        Assert.True(aggregator.ShouldLog("key", "b"));

        aggregator.Reset("key");
        Assert.True(aggregator.ShouldLog("key", "a"));
    }

    [Fact]
    public void ProcessErrorUsesTheInnerMessageAsDetails()
    {
        // Single shows that this exception gives one entry; its JSON holds the type as a number,
        // the outer message, and the inner exception's message as details.
        var entry = ProcessErrorMessage.Format(ProcessErrorType.Scanning,
            new InvalidOperationException("outer", new IOException("inner"))).Single();

        var json = JsonDocument.Parse(entry).RootElement;
        Assert.Equal((int)ProcessErrorType.Scanning, json.GetProperty("type").GetInt32());
        Assert.Equal("outer", json.GetProperty("message").GetString());
        Assert.Equal("inner", json.GetProperty("details").GetString());
    }
}
