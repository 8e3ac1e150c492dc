using System.Globalization;

namespace jalridex.mdss.storages;

public static class PortValidator
{
    private const int MinPort = 1;
    private const int MaxPort = 65535;

    /// <summary>
    /// Validates a port value.
    /// </summary>
    /// <param name="port">The port value to validate.</param>
    /// <returns>
    /// True if the port is a valid integer within the valid range, false otherwise.
    /// </returns>
    public static bool IsValid(string port)
    {
        // Null, empty and whitespace input all count as invalid.
        if (string.IsNullOrWhiteSpace(port))
        {
            return false;
        }

        // Invariant culture keeps parsing independent of locale; "0", "65536" and values like
        // "8080.5" are rejected.
        return int.TryParse(port, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
               && value is >= MinPort and <= MaxPort;
    }
}
