namespace jalridex.mdcs.common;

public static class CommonEnvironmentVariable
{
    private const string EnabledModulesEnvName = "ENABLED_MODULES";
    private const string LogCreationOfTempFilesEnvName = "LOG_CREATION_OF_TEMP_FILES";

    /// <summary>
    /// Protocol modules (integer protocol type values, comma separated) that may be used. When the
    /// variable is unset every module is enabled.
    /// </summary>
    public static EnabledModuleSet EnabledModules { get; } =
        new(Environment.GetEnvironmentVariable(EnabledModulesEnvName));

    public static bool LogCreationOfTempFiles { get; } =
        Environment.GetEnvironmentVariable(LogCreationOfTempFilesEnvName) is { } value && !value.IsNullOrWhiteSpace()
        && value.ParseToBool(LogCreationOfTempFilesEnvName);
}

public sealed class EnabledModuleSet
{
    private readonly HashSet<int>? _modules;

    public EnabledModuleSet(string? modules)
    {
        if (modules.IsNullOrWhiteSpace())
            return;

        _modules = modules!.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(int.Parse).ToHashSet();
    }

    public bool Contains(int module) => _modules?.Contains(module) ?? true;
}
