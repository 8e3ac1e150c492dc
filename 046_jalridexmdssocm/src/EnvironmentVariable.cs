/*
 * Reads the short product name once, on first use of the class, from PRODUCT_NAME_SHORT. It falls
 * back to MDSS when the variable is unset, empty or whitespace, and later changes to the variable
 * are not picked up.
 */
namespace jalridex.mdss.ocm;

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "Static environment variable holder with no business logic; testing requires process-level env var manipulation which causes test isolation issues.")]
internal static class EnvironmentVariable
{
    private const string ProductNameShortEnv = "PRODUCT_NAME_SHORT";
    private const string DefaultProductNameShort = "MDSS";

    internal static string ProductNameShort { get; }

    static EnvironmentVariable()
    {
        ProductNameShort = GetProductNameShort();
    }

    private static string GetProductNameShort()
    {
        var value = System.Environment.GetEnvironmentVariable(ProductNameShortEnv);
        return string.IsNullOrWhiteSpace(value) ? DefaultProductNameShort : value;
    }
}
