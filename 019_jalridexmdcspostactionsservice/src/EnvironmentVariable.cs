/*
 * Reads three settings from environment variables and exposes them as read-only properties: the
 * Core certificate validation type, and the base wait and count for post-action retries. The
 * static constructor reads them once, on first use of the class, so changes to the environment
 * after that are not seen. An unset or whitespace-only variable falls back to Default, 30 seconds
 * or 3 retries.
 */
using jalridex.mdcs.common;

namespace jalridex.mdcs.post.actions.service;

internal static class EnvironmentVariable
{
    private const string MdCoreCertificateValidationTypeEnvName = "MD_CORE_CERTIFICATE_VALIDATION";
    private const string PollyPostActionRetryTimeEnvName = "POLLY_POST_ACTION_RETRY_TIME";
    private const string PollyPostActionRetryCountEnvName = "POLLY_RETRY_COUNT";

    private const int DefaultPostActionRetryTimeInSeconds = 30;
    private const int DefaultPostActionRetryCount = 3;

    public static CertificateValidationType MdCoreCertificateValidationType { get; }
    public static int PollyPostActionRetryTime { get;}
    public static int PollyPostActionRetryCount { get;}

    static EnvironmentVariable()
    {
        MdCoreCertificateValidationType = ParseMdCoreCertificateValidationType();
        PollyPostActionRetryTime = GetPollyPostActionRetryTimeEnv();
        PollyPostActionRetryCount = GetPollyPostActionRetryCountEnv();
    }

    private static CertificateValidationType ParseMdCoreCertificateValidationType()
    {
        string? mdCoreCertificateValidationTypeEnvVar = Environment.GetEnvironmentVariable(MdCoreCertificateValidationTypeEnvName);
        return mdCoreCertificateValidationTypeEnvVar.IsNullOrWhiteSpace()
            ? CertificateValidationType.Default
            : GenericParser.ParseToEnum<CertificateValidationType>(mdCoreCertificateValidationTypeEnvVar);
    }

    private static int GetPollyPostActionRetryTimeEnv()
    {
        string? pollyPostActionRetryTimeEnv = Environment.GetEnvironmentVariable(PollyPostActionRetryTimeEnvName);
        if (pollyPostActionRetryTimeEnv.IsNullOrWhiteSpace())
        {
            return DefaultPostActionRetryTimeInSeconds;
        }

        // Any integer that TryParse accepts is returned unchanged, including zero and negative
        // values; text such as "30s" fails to parse and yields 30.
        return int.TryParse(pollyPostActionRetryTimeEnv, out int postActionRetryTimeInInt) ? postActionRetryTimeInInt : DefaultPostActionRetryTimeInSeconds;
    }

    private static int GetPollyPostActionRetryCountEnv()
    {
        string? pollyPostActionRetryCountEnv = Environment.GetEnvironmentVariable(PollyPostActionRetryCountEnvName);
        if (pollyPostActionRetryCountEnv.IsNullOrWhiteSpace())
        {
            return DefaultPostActionRetryCount;
        }

        // Same fallback as the retry time: "5" gives 5, while "five" fails to parse and gives 3.
        return int.TryParse(pollyPostActionRetryCountEnv, out int postActionRetryCountInInt) ? postActionRetryCountInInt : DefaultPostActionRetryCount;
    }
}
