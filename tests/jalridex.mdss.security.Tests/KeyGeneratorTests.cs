using jalridex.mdss.security;
using Xunit;

namespace jalridex.mdss.security.Tests;

public class KeyGeneratorTests
{
    [Fact]
    public void GeneratedKeyIsFreshBase64Of32Bytes()
    {
        var generator = new KeyGenerator();

        var key = generator.GenerateKey();

        Assert.Equal(44, key.Length);
        Assert.Equal(32, Convert.FromBase64String(key).Length);
        Assert.NotEqual(key, generator.GenerateKey());
    }
}
