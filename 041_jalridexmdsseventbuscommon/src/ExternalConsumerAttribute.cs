namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Marks an event that a product outside this service sends, with what it uses the event for.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class ExternalConsumerAttribute(string product, params string[] usages) : Attribute
{
    public string Product { get; } = product;

    public IReadOnlyList<string> Usages { get; } = usages;
}
