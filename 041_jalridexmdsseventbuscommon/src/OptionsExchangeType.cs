namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Exchange type names for EventBusOptions.
/// </summary>
public static class OptionsExchangeType
{
    public const string Direct = "direct";
}
