/*
 * Sends discovery messages through JsonParser and back, to check that DiscoveryInformation keeps
 * its concrete subtype and its fields. It tests this both nested in an event and when serialized
 * through the base type, so the subtype must be recorded in the JSON itself.
 */
using jalridex.mdcs.common;
using jalridex.mdss.discovery;
using Xunit;

public class DiscoveryInformationJsonTests
{
    [Fact]
    public void Directory_information_survives_a_message_round_trip_as_its_subclass()
    {
        var json = JsonParser<StartDiscoveryEvent>.Serialize(new StartDiscoveryEvent
        {
            ScanId = "s1", TenantId = "t",
            DiscoveryInformation = new DirectoryDiscoveryInformation { DirectoryDetails = "dir", ScanExecutionId = "e1", StorageProtocolType = StorageProtocolType.Smb }
        });

        var info = Assert.IsType<DirectoryDiscoveryInformation>(JsonParser<StartDiscoveryEvent>.Deserialize(json!).DiscoveryInformation);
        Assert.Equal(("dir", "e1", StorageProtocolType.Smb), (info.DirectoryDetails, info.ScanExecutionId, info.StorageProtocolType));
        // Serializing through the base DiscoveryInformation type must still read back as
        // StorageDiscoveryInformation, so the subtype is written even when the declared type is
        // the base.
        Assert.IsType<StorageDiscoveryInformation>(JsonParser<DiscoveryInformation>.Deserialize(JsonParser<DiscoveryInformation>.Serialize(new StorageDiscoveryInformation())!));
        Assert.Equal("m", JsonParser<WebHookDiscoveryObjectEvent>.Deserialize(JsonParser<WebHookDiscoveryObjectEvent>.Serialize(
            new WebHookDiscoveryObjectEvent { ScanId = "s", TenantId = "t", DiscoveryInformation = new ObjectDiscoveryInformation { ObjectMetadata = "m" } })!).DiscoveryInformation.ObjectMetadata);
    }
}
