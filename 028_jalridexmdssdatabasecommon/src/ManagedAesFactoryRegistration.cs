using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

public static class ManagedAesFactoryRegistration
{
    /// <summary>
    /// Registers 002's ManagedAesFactory per scope with the encryption key stored in the settings (049 rotate, the
    /// re-encryption saga's promote step) as its current key, so the programs decrypt and encrypt with it once one exists.
    /// </summary>
    public static IServiceCollection AddManagedAesFactoryWithStoredKey(this IServiceCollection services) =>
        services.AddScoped<IManagedAesFactory>(provider => new ManagedAesFactory(() =>
            provider.GetRequiredService<ISettingsRepository>().GetEncryptionKey().GetAwaiter().GetResult() is { } settings
                ? JsonSerializer.Deserialize<EncryptionKeySql>(settings.Value)?.Value
                : null));
}
