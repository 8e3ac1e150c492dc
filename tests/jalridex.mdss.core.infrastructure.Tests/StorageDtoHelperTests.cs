/*
 * Checks that StorageDtoHelper.CreateStorageDto picks the DTO subtype from a NewStorage record's
 * protocol and vendor and fills its protocol-specific fields from the JSON in Source. Every test
 * builds its record through the Storage factory and asserts on the concrete type it gets back.
 */
using System.ComponentModel;
using System.Text.Json;
using jalridex.mdss.core.infrastructure;
using Xunit;

namespace jalridex.mdss.core.infrastructure.Tests;

public class StorageDtoHelperTests
{
    /// <summary>
    /// Whatever object the test passes becomes a JSON string in Source. The status is always Error
    /// so that the status mapping can be checked.
    /// </summary>
    private static NewStorage Storage(StorageProtocolType protocol, StorageVendorType vendor, object source) => new()
    {
        Id = "s1", Name = "storage", GroupId = "g1", AccountId = "a1", ClientId = "c1", StorageFunctionality = "f",
        Source = JsonSerializer.Serialize(source),
        StorageType = new NewStorageType { Name = "type", CategoryType = StorageCategoryType.Cloud, ProtocolType = protocol, VendorType = vendor },
        StorageStatus = new NewStorageStatus { StatusType = StorageStatusType.Error, Message = "down" }
    };

    [Fact]
    public void SharePointStorage_GetsMemberAndScanFlags()
    {
        // Group is whitespace only, and the DTO is expected to come back with an empty Group.
        var source = new GraphSource { Group = "  ", GroupUrl = "https://site", Member = new StorageMemberDto { Id = "m1", Name = "Docs", NameUrl = "docs" } };
        // A single real-time scan should raise ScansInProgress and IsRtpInProgress but leave
        // IsScheduledScanInProgress false.
        var scans = new[] { new ScanDto { ScanType = ScanType.RealTime } };

        var dto = Assert.IsType<GraphStorageDto>(StorageDtoHelper.CreateStorageDto(Storage(StorageProtocolType.GraphSdk, StorageVendorType.SharePoint, source), scans));

        Assert.Equal("m1", dto.Member.Id);
        Assert.Null(dto.UserInfo);
        Assert.Equal(string.Empty, dto.Group);
        Assert.Equal(StorageVendorTypeDto.SharePoint, dto.StorageType.VendorType);
        // The status enum is expected to reach the DTO as its integer value.
        Assert.Equal((int)StorageStatusType.Error, dto.StorageStatus.StatusType);
        Assert.True(dto.ScansInProgress);
        Assert.True(dto.IsRtpInProgress);
        Assert.False(dto.IsScheduledScanInProgress);
    }

    [Fact]
    public void OneDriveStorage_GetsUserInfoAndNoMember()
    {
        var source = new GraphSource { UserInfo = new GraphUserInfo { Upn = "u@x", UserId = "u1" } };

        var dto = Assert.IsType<GraphStorageDto>(StorageDtoHelper.CreateStorageDto(Storage(StorageProtocolType.GraphSdk, StorageVendorType.OneDrive, source), []));

        Assert.Equal("u1", dto.UserInfo.UserId);
        Assert.Null(dto.Member);
        Assert.False(dto.ScansInProgress);
    }

    [Fact]
    public void FtpStorage_MissingFolderBecomesEmpty()
    {
        // An FtpSource with no folder set should produce an empty FolderPath, not null.
        var dto = Assert.IsType<FtpStorageDto>(StorageDtoHelper.CreateStorageDto(Storage(StorageProtocolType.Ftp, StorageVendorType.Ftp, new FtpSource()), []));

        Assert.Equal(string.Empty, dto.FolderPath);
    }

    [Fact]
    public void ProtocolWithoutDto_Throws()
    {
        // GitHubSdk stands here for a protocol that has no DTO, and the helper should throw
        // InvalidEnumArgumentException for it.
        Assert.Throws<InvalidEnumArgumentException>(() =>
            StorageDtoHelper.CreateStorageDto(Storage(StorageProtocolType.GitHubSdk, StorageVendorType.GitHub, new object()), []));
    }
}
