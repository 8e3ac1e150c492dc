using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.ocm;

/// <summary>
/// Bidirectional mapping between CM10 slot name strings and <see cref="VPackConfigType"/> enum values.
/// </summary>
public static class Cm10ConfigSlotMapping
{
    /// <summary>Canonical CM10 slot name for <paramref name="configType"/>. Throws for unknown values.</summary>
    public static string GetSlotName(VPackConfigType configType)
    {
        // Every VPackConfigType listed below has a slot, so this only fails for values added to
        // the enum later.
        if (SlotNames.TryGetValue(configType, out var slot))
        {
            return slot;
        }

        // Thrown rather than falling back, so a missing slot name is never sent silently.
        throw new ArgumentOutOfRangeException(nameof(configType), configType,
            $"No CM10 slot name defined for {configType}");
    }

    /// <summary>Resolves an incoming CM10 slot name to its <see cref="VPackConfigType"/> (case-insensitive). Throws for unknown slots.</summary>
    public static VPackConfigType GetConfigType(string slotName)
    {
        // Matching ignores case, so "1_SCAN_SETTINGS" and "1_scan_settings" resolve to the same
        // type.
        if (ConfigTypes.TryGetValue(slotName, out var configType))
        {
            return configType;
        }

        throw new ArgumentOutOfRangeException(nameof(slotName), slotName,
            $"No VPackConfigType defined for slot '{slotName}'");
    }

    /// <summary>
    /// Non-throwing variant for slot names coming from the console that may not be known here.
    /// </summary>
    public static bool TryGetConfigType(string slotName, out VPackConfigType configType)
    {
        return ConfigTypes.TryGetValue(slotName, out configType);
    }

    /// <summary>
    /// Single source of truth for the mapping; the reverse table is built from it, so add new
    /// entries only here. Slot names must stay unique or building the reverse table throws at type
    /// initialisation.
    /// </summary>
    private static readonly Dictionary<VPackConfigType, string> SlotNames = new()
    {
        { VPackConfigType.ScanConfigs, "1_scan_settings" },
        { VPackConfigType.StorageConfigs, "2_storage_settings" },
        { VPackConfigType.SmtpConfigs, "3_smtp_settings" },
        { VPackConfigType.NotificationConfigs, "4_notification_settings" },
        { VPackConfigType.RetentionConfigs, "5_retention_settings" },
        { VPackConfigType.ExternalLoggerConfigs, "6_external_logger_settings" },
        { VPackConfigType.UserConfigs, "7_user_settings" },
        { VPackConfigType.LicenseConfigs, "8_license_settings" }
    };

    /// <summary>
    /// Declared after SlotNames on purpose, because static initialisers run in textual order and
    /// this one reads SlotNames.
    /// </summary>
    private static readonly Dictionary<string, VPackConfigType> ConfigTypes =
        SlotNames.ToDictionary(kv => kv.Value, kv => kv.Key, StringComparer.OrdinalIgnoreCase);
}
