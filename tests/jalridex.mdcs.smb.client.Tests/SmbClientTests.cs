/*
 * Integration tests for the SMB file and discovery clients against a live share on the loopback
 * host, plus a unit check of the SMB retry policy. Storage builds the SmbCompatibleStorage that
 * both clients are created from, and it encrypts the password with ManagedAesFactory. That
 * encryption needs the pass-phrase variable, which PassPhrase sets before any test runs. The main
 * test writes two files into a fresh folder, then discovers, reads, renames and deletes them in
 * that order, and each step relies on the files the earlier steps left.
 */
using System.Runtime.CompilerServices;
using System.Text;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using SMBLibrary;
using Xunit;

namespace jalridex.mdcs.smb.client.Tests;

/// <summary>
/// Against the samba share that .ci/servers.sh starts on 127.0.0.1:445 (share "mdss", user root,
/// password "mdss"; SMB_SHARE, SMB_USER and SMB_PASSWORD override them).
/// </summary>
public sealed class SmbClientTests
{
    /// <summary>
    /// Runs once when the test assembly loads, so the variable exists before the static Factory or
    /// any Storage call builds a ManagedAes. A value already set in the environment is left in
    /// place.
    /// </summary>
    [ModuleInitializer]
    internal static void PassPhrase()
    {
        // The AES pass-phrase of 002's ManagedAesFactory comes from the environment (.ci/env.sh); any value does here.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable)))
            Environment.SetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable, "smb-tests");
    }

    private static readonly SmbClientFactory Factory = new(new ManagedAesFactory(), new FileApi(), new SmbApiRetryPolicyFactory());

    /// <summary>
    /// The password argument overrides SMB_PASSWORD and its default, which lets the logon test hand
    /// in a wrong one. The folder is appended to the share path, so an empty folder points at the
    /// share root.
    /// </summary>
    private static SmbStorage Storage(string folder, string? password = null) => new SmbCompatibleStorage
    {
        StorageCredentials = new SmbCredentials
        {
            Server = "127.0.0.1",
            User = Environment.GetEnvironmentVariable("SMB_USER") ?? "root",
            Password = new ManagedAesFactory().CreateManagedAes().EncryptUtf8ToBase64(password ?? Environment.GetEnvironmentVariable("SMB_PASSWORD") ?? "mdss")
        },
        Source = new SmbSource { SharePath = $@"\\127.0.0.1\{Environment.GetEnvironmentVariable("SMB_SHARE") ?? "mdss"}\{folder}" }
    };

    [Fact]
    public async Task FilesWrittenToTheShareAreDiscoveredReadRenamedAndDeleted()
    {
        // A GUID-based folder keeps runs apart, so the exact two-path discovery assertion sees
        // only this test's files.
        var folder = $"t{Guid.NewGuid():N}";
        var storage = Storage(folder);
        var files = Factory.CreateSmbFileClient(storage);
        var discovery = Factory.CreateSmbDiscoveryClient(storage);
        // This is set a minute early so that small clock differences with the server don't drop
        // the fresh uploads from DiscoverSinceDate.
        var before = DateTime.UtcNow.AddMinutes(-1);

        // The two uploads use backslash and forward-slash separators, and the discovery assertions
        // expect both back as backslash paths.
        var uploaded = await files.UploadFile($@"{folder}\sub\report.txt", new MemoryStream(Encoding.UTF8.GetBytes("hello smb")));
        await files.UploadFile($"{folder}/top.bin", new MemoryStream(new byte[200_000]));

        Assert.True(await discovery.TestShare());
        var found = await discovery.Discover().ToListAsync();
        Assert.Equal([$@"{folder}\sub\report.txt", $@"{folder}\top.bin"], found.Select(f => f.Path).Order());
        Assert.Equal(200_000, found.Single(f => f.Name == "top.bin").Size);
        Assert.Equal(2, await discovery.DiscoverSinceDate(before).CountAsync());
        Assert.Empty(await discovery.DiscoverSinceDate(DateTime.UtcNow.AddMinutes(5)).ToListAsync());
        // DiscoverSingleFile gets a share-prefixed, forward-slash path, yet it must resolve to the
        // same file whose hash UploadFile returned.
        Assert.Equal(uploaded.Hash, (await discovery.DiscoverSingleFile($"mdss/{folder}/sub/report.txt")).Hash);

        await using (var stream = await files.GetStream(uploaded.Path))
            Assert.Equal("hello smb", await new StreamReader(stream).ReadToEndAsync());

        var renamed = await files.RenameFile(uploaded.Path, "report.txt.deleted");
        Assert.Equal($@"{folder}\sub\report.txt.deleted", renamed.Path);
        await files.DeleteFile(renamed.Path);
        // Once the file is deleted, GetFile must raise SmbException carrying the server's
        // not-found status rather than return nothing.
        var missing = await Assert.ThrowsAsync<SmbException>(() => files.GetFile(renamed.Path));
        Assert.Equal(NTStatus.STATUS_OBJECT_NAME_NOT_FOUND, missing.Status);
        // A path that names a directory rather than a file is refused too.
        await Assert.ThrowsAsync<SmbException>(() => discovery.DiscoverSingleFile($@"{folder}\sub"));
        await files.DeleteFile($"{folder}/top.bin");
    }

    [Fact]
    public async Task AShareThatRefusesTheLogonFailsTheTest()
    {
        Assert.False(await Factory.CreateSmbDiscoveryClient(Storage("", "wrong password")).TestShare());
    }

    [Fact]
    public async Task OnlyPassingFailuresAreRetried()
    {
        var policy = new SmbApiRetryPolicyFactory().CreateRetryPolicy();
        var calls = 0;
        // The first call throws a sharing violation and the second succeeds, so calls ends at 2:
        // that status is retried.
        await policy.ExecuteAsync(() => ++calls == 1 ? throw new SmbException("busy", NTStatus.STATUS_SHARING_VIOLATION) : Task.CompletedTask);
        Assert.Equal(2, calls);

        calls = 0;
        // A not-found status is not retried, so the exception reaches the caller after a single
        // call.
        await Assert.ThrowsAsync<SmbException>(() => policy.ExecuteAsync(() =>
        {
            calls++;
            throw new SmbException("missing", NTStatus.STATUS_OBJECT_NAME_NOT_FOUND);
        }));
        Assert.Equal(1, calls);
    }
}
