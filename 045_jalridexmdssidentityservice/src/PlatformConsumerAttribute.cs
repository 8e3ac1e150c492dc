namespace jalridex.mdss.identity.service;

/// <summary>Documents which platform service consumes a message and through which flows.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
internal sealed class PlatformConsumerAttribute(string consumer, string[] flows) : Attribute
{
    public string Consumer { get; } = consumer;
    public string[] Flows { get; } = flows;
}
