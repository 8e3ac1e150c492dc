using Xunit;

namespace jalridex.mdss.storages.Tests;

public class StorageRulesTests
{
    private sealed class Normalizer : StringNormalizedParameters
    {
        public static string Folder(string? location, bool slashAtTheEnd) => NormalizeFolderLocation(location, slashAtTheEnd);
        public static string PlatformFolder(string? location) => NormalizePlatformSpecificFolderLocation(location);
        public static string Parameter(string? value) => NormalizeParameterString(value);
    }

    [Theory]
    [InlineData("1", true)]
    [InlineData("65535", true)]
    [InlineData("0", false)]
    [InlineData("65536", false)]
    [InlineData("8080.5", false)]
    [InlineData(" ", false)]
    public void Port_MustBeAnIntegerFrom1To65535(string port, bool valid) =>
        Assert.Equal(valid, PortValidator.IsValid(port));

    [Fact]
    public void VendorSets_PlaceNetAppOntapInBothFileProtocols()
    {
        Assert.True(VendorType.NetAppOntap.IsNfsOrCompatible());
        Assert.True(VendorType.NetAppOntap.IsSmbOrCompatible());
        Assert.False(VendorType.NetAppOntap.IsAwsOrS3Compatible());
        Assert.True(VendorType.Wasabi.IsAwsOrS3Compatible());
        Assert.True(VendorType.GoogleCloud.HasGloballyUniqueBucketName());
        Assert.False(VendorType.AmazonS3.HasGloballyUniqueBucketName());
    }

    [Fact]
    public void FolderLocations_UseForwardSlashes_WithOrWithoutATrailingOne()
    {
        Assert.Equal("a/b/", Normalizer.Folder(@"/a\b", slashAtTheEnd: true));
        Assert.Equal("a/b", Normalizer.Folder("a/b//", slashAtTheEnd: false));
        Assert.Equal("", Normalizer.Folder("  ", slashAtTheEnd: true));
        Assert.Equal("x", Normalizer.Parameter(" x\0"));
        var s = Path.DirectorySeparatorChar;
        Assert.Equal($"a{s}b", Normalizer.PlatformFolder(@"a/b\"));
    }

    [Fact]
    public void ValidateStorageEvent_IsIncompleteOnlyWhenARequiredValueIsNull()
    {
        var storage = new StorageInformation
        {
            Name = "", Source = "", StorageFunctionality = "scan", VendorType = VendorType.AmazonS3,
            ProtocolType = default, GroupId = "g", AccountId = "a", WorkflowId = "w", StorageStatus = StorageStatus.Operational()
        };
        var validate = new ValidateStorageEvent
        {
            TenantId = "t", StorageInformation = storage, SameVendorTypeStorages = [], ProtocolType = default, GroupId = "g", AccountId = "a"
        };

        Assert.False(validate.CheckNullity());
        storage.WorkflowId = null;
        Assert.True(validate.CheckNullity());
    }
}
