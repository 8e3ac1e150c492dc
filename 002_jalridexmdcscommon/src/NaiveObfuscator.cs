namespace jalridex.mdcs.common;

public enum ObfuscatingMethod
{
    Trump
}

/// <summary>
/// Gives the AES pass-phrase. The hidden value is not kept in the code: it is read from the
/// MDSS_AES_PASSPHRASE environment variable.
/// </summary>
public sealed class NaiveObfuscator
{
    public const string PassPhraseVariable = "MDSS_AES_PASSPHRASE";

    public NaiveObfuscator(ObfuscatingMethod method)
    {
        Method = method;
    }

    public ObfuscatingMethod Method { get; }

    public string Get => Environment.GetEnvironmentVariable(PassPhraseVariable) is { Length: > 0 } passPhrase
        ? passPhrase
        : throw new InvalidOperationException($"The environment variable {PassPhraseVariable} is not set.");
}
