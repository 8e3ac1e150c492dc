namespace jalridex.mdcs.common;

public static class EnvironmentVariableParser
{
    /// <summary>
    /// Parses the value of a true/false environment variable; a value that is not a bool is
    /// logged under the variable's name and counts as false.
    /// </summary>
    public static bool ParseToBool(this string value, string environmentVariableName)
    {
        if (bool.TryParse(value?.Trim(), out var result))
            return result;

        ServiceLogger.LogError(LoggerName.CommonLibrary,
            $"Environment variable {environmentVariableName} has the value '{value}', which is not true or false; false is used.");
        return false;
    }
}
