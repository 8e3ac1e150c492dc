/*
 * Tests how exported settings JSON is upgraded to the current import shape. ImportConfigUpgrader
 * runs the steps that ImportConfigVersionUpgradeFactory.GetUpgrades picks for the config's
 * Version, and each IImportConfigUpgrade takes JSON text and returns JSON text. The tests carry a
 * 2.1.4 sample to the end and chain the older steps by hand. They also check step selection, the
 * untouched 0.0.0 config, the outdated check, bad input, and a storage's round trip through import
 * requests.
 */
using jalridex.mdcs.models;
using Newtonsoft.Json;
using Xunit;

namespace jalridex.mdcs.import.data.Tests;

public sealed class UpgradeTests
{
    /// <summary>
    /// Reads Samples/settings-{version}.json under AppContext.BaseDirectory, the folder the test
    /// binaries run from.
    /// </summary>
    private static string Sample(string version) =>
        System.IO.File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Samples", $"settings-{version}.json"));

    private readonly ImportConfigUpgrader _upgrader = new(new ImportConfigVersionUpgradeFactory());

    [Fact]
    public void UpgradeImportConfig_Carries214ExportThroughEveryStepToTheCurrentShape()
    {
        // The upgrader returns JSON text, which is deserialized here into the current
        // ImportExportSettings.
        var settings = JsonConvert.DeserializeObject<ImportExportSettings>(_upgrader.UpgradeImportConfig(Sample("2.1.4")))!;

        // 3.1.3 is the target of the last step that GetUpgrades lists.
        Assert.Equal("3.1.3", settings.Version);
        Assert.Equal("KEY-1", settings.ActivationKey);
        var smb = Assert.Single(settings.SmbStorages);
        Assert.Equal(("s1", "srv", "p1"), (smb.Id, smb.SmbCredentials.Server, smb.ScanConfig.CorePoolId));
        Assert.True(smb.ScanConfig.RealTimeScanConfig.IsEnabled);
        var files = Assert.Single(settings.AzureFilesStorages);
        Assert.Equal(("account1", "key", "share1"), (files.AzureFilesCredentials.AccountName, files.AzureFilesCredentials.AccountKey, files.AzureFilesCredentials.ShareName));
        // Upgraded Azure Files storages get the AzureFilesSdk protocol type.
        Assert.Equal(StorageProtocolType.AzureFilesSdk, files.AzureFilesStorageType.ProtocolType);
        Assert.Equal("k", Assert.Single(settings.MetaDefenderCores).ApiKey);
        Assert.Equal(GeneratedReportNotificationsRecipientsType.AllRegisteredUsers, settings.EmailNotificationsConfig.GeneratedReportNotificationsConfig.RecipientsType);
        Assert.False(settings.EmailNotificationsConfig.BlockedFileNotificationsConfig.IsEnabled);
    }

    [Fact]
    public void OlderUpgraders_Carry210ExportTo214()
    {
        var config = Sample("2.1.0");
        // The steps up to 2.1.4 are applied in order, each taking the previous step's output, and
        // the result is read with the legacy 2.1.4 type.
        foreach (var upgrade in new IImportConfigUpgrade[]
                 {
                     new ImportConfigUpgradeToVersion211(), new ImportConfigUpgradeToVersion212(),
                     new ImportConfigUpgradeToVersion213(), new ImportConfigUpgradeToVersion214()
                 })
            config = upgrade.UpgradeImportConfig(config);
        var settings = JsonConvert.DeserializeObject<ImportExportSettingsLegacy214>(config)!;

        Assert.Equal(new Version(2, 1, 4), settings.Version);
        Assert.Equal("KEY-0", settings.ActivationKey);
        Assert.Equal(SecureSocketOption.StartTls, settings.Smtp.SecureSocketOption);
        var core = Assert.Single(settings.MetaDefenderCores);
        Assert.Equal("http://core:8008/", core.Url);
        var s3 = Assert.Single(settings.S3CompatibleStorages);
        Assert.Equal(("http://minio", "b1"), (s3.S3CompatibleCredentials.ServiceUrl, s3.S3CompatibleSource.BucketName));
        // The S3-compatible storage takes the pool id of its single core.
        Assert.Equal(core.CorePoolId, s3.ScanConfig.CorePoolId);
        var smb = Assert.Single(settings.SmbStorages);
        // The SMB storage's pool is the one found in CorePools under the default imported pool
        // name.
        Assert.Equal(settings.CorePools.Single(p => p.Name == "Default Imported MetaDefender Core Pool").Id, smb.ScanConfig.CorePoolId);
        // The SMB storage's file tags all come out enabled, while the S3 storage gets no tagging
        // config at all.
        Assert.All(smb.ScanConfig.PostActionsScanConfig.FileTaggingConfig.FileTags, tag => Assert.True(tag.IsEnabled));
        Assert.Null(s3.ScanConfig.PostActionsScanConfig.FileTaggingConfig);
    }

    [Fact]
    public void GetUpgrades_From222_ReturnsTheLaterStepsInOrder()
    {
        // From 2.2.2 the steps to 2.2.3, 3.0.0, 3.1.2 and 3.1.3 must follow in exactly that order.
        var steps = new ImportConfigVersionUpgradeFactory().GetUpgrades(new Version(2, 2, 2)).Select(s => s.GetType());

        Assert.Equal(new[]
        {
            typeof(ImportConfigUpgradeToVersion223), typeof(ImportConfigUpgradeToVersion300),
            typeof(ImportConfigUpgradeToVersion312), typeof(ImportConfigUpgradeToVersion313)
        }, steps);
    }

    [Fact]
    public void UpgradeImportConfig_ReturnsDevelopmentExportUnchanged()
    {
        // With Version 0.0.0 the upgrader returns the very same string instance, not a
        // re-serialized copy.
        const string config = "{\"Version\":\"0.0.0\",\"SmbStorages\":null}";

        Assert.Same(config, _upgrader.UpgradeImportConfig(config));
    }

    /// <summary>
    /// A config with no Version counts as outdated, as does 2.1.3; 2.1.4 does not.
    /// </summary>
    [Theory]
    [InlineData("{\"Version\":\"2.1.3\"}", true)]
    [InlineData("{\"Version\":\"2.1.4\"}", false)]
    [InlineData("{}", true)]
    public void IsVersionOutdated_FlagsExportsOlderThan214(string config, bool outdated) =>
        Assert.Equal(outdated, _upgrader.IsVersionOutdated(config));

    /// <summary>
    /// Both unparsable JSON and a non-numeric Version are reported as ImportConfigUpgradeException.
    /// </summary>
    [Theory]
    [InlineData("not json")]
    [InlineData("{\"Version\":\"two\"}")]
    public void UpgradeImportConfig_RejectsBadInput(string config) =>
        Assert.Throws<ImportConfigUpgradeException>(() => _upgrader.UpgradeImportConfig(config));

    [Fact]
    public void ExportedStorage_ImportsBackWithItsCredentialsAndClient()
    {
        var storage = new AmazonS3Storage
        {
            Id = "s1", Name = "bucket", ClientId = "client-1",
            StorageCredentials = new AmazonS3Credentials { AccessKeyId = "a", AssumeRoleArn = "arn:role" },
            Source = new AmazonS3Source { BucketName = "b1" }
        };

        // Exports the storage to an import request and converts it back. Id, ClientId, the
        // assume-role ARN and the bucket must survive, and the storage type must come back as
        // AmazonS3StorageType.
        var request = Assert.Single(StoragesToStorageImportRequest.CreateAmazonS3Storages([storage]));
        var imported = Assert.Single(StorageImportRequestToStorages.CreateAmazonS3Storages([request]));

        Assert.Equal(("s1", "client-1", "arn:role", "b1"),
            (imported.Id, imported.ClientId, ((AmazonS3Credentials)imported.StorageCredentials).AssumeRoleArn, ((AmazonS3Source)imported.Source).BucketName));
        Assert.IsType<AmazonS3StorageType>(imported.StorageType);
    }
}
