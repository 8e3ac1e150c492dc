/*
 * Tests for BoxItemsRequests against a stub Box environment whose files live in a temp folder
 * named through BOX_STUB_ROOT. The constructor sets that variable and then builds JWT auth and an
 * admin client. The tests use this client to create folders and files directly, then check the
 * paging and path lookup of the request methods.
 */
using System.Text;
using Box.V2.Config;
using Box.V2.JWTAuth;
using Box.V2.Models;
using Xunit;

namespace jalridex.mdcs.box.Tests;

public sealed class BoxItemsRequestsTests
{
    private readonly IBoxClient _admin;
    private readonly BoxItemsRequests _requests = new(new BoxItemsRequestsFactory(new BoxRetryPolicyFactory()));

    public BoxItemsRequestsTests()
    {
        Environment.SetEnvironmentVariable("BOX_STUB_ROOT", Path.Combine(Path.GetTempPath(), "box-stub-tests"));
        var auth = new BoxJWTAuth(new BoxConfig("app", "secret", Guid.NewGuid().ToString("N"), "key", "pass", "kid"));
        _admin = (BoxClient)auth.AdminClient(auth.AdminToken());
    }

    [Fact]
    public async Task GetFolderItems_pages_by_limit_until_the_total_count_is_passed()
    {
        var folderId = await CreateFolder("Docs", BoxConstants.RootFolderId);
        for (var i = 0; i < 5; i++)
        {
            await _admin.FilesManager.UploadAsync(
                new BoxFileRequest { Name = $"f{i}.txt", Parent = new BoxRequestEntity { Id = folderId } },
                new MemoryStream(Encoding.UTF8.GetBytes("x")));
        }

        var pages = new List<IList<BoxItem>>();
        // Five files with limit 2 must come back as pages of 2, 2 and 1, so paging stops once the
        // total count is passed; the distinct-id check shows that no item repeats across pages.
        await foreach (var page in _requests.GetFolderItems(_admin, folderId, limit: 2))
        {
            pages.Add(page);
        }

        Assert.Equal(new[] { 2, 2, 1 }, pages.Select(p => p.Count));
        Assert.Equal(5, pages.SelectMany(p => p).Select(i => i.Id).Distinct().Count());
    }

    [Fact]
    public async Task GetBoxStorageConfiguredFolder_picks_the_folder_whose_full_path_matches()
    {
        var docs = await CreateFolder("Docs", BoxConstants.RootFolderId);
        var wanted = await CreateFolder("Reports", docs);
        // A decoy Reports folder under Old makes a lookup by the last name alone ambiguous; only
        // the folder whose whole path is Docs/Reports may match, and a path whose parent doesn't
        // exist gives null.
        await CreateFolder("Reports", await CreateFolder("Old", BoxConstants.RootFolderId));

        var folder = await _requests.GetBoxStorageConfiguredFolder(_admin, "Docs/Reports");

        Assert.Equal(wanted, folder.Id);
        Assert.Equal("/All Files/Docs/Reports", folder.GetFullPath());
        Assert.Null(await _requests.GetBoxStorageConfiguredFolder(_admin, "Missing/Reports"));
    }

    private async Task<string> CreateFolder(string name, string parentId) =>
        (await _admin.FoldersManager.CreateAsync(new BoxFolderRequest
        {
            Name = name,
            Parent = new BoxRequestEntity { Id = parentId }
        })).Id;
}
