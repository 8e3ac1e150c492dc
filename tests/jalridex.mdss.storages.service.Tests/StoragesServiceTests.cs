using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Npgsql;
using Xunit;

namespace jalridex.mdss.storages.service.Tests;

public class StoragesServiceTests(ServiceFixture service) : IClassFixture<ServiceFixture>
{
    private static string Unique(string name) => $"{name}-{Guid.NewGuid():N}";

    [Fact]
    public async Task Group_IsAddedReadUpdatedAndDeleted()
    {
        var group = await service.AddGroup(Unique("group"));

        var read = await service.Rpc<GroupDbQueryEvent, GroupDbQueryRpcResponse>(
            new GroupDbQueryEvent { TenantId = null, DbQueryType = DbQueryType.GetById, Content = ServiceFixture.Json(new { GroupId = group.Id }) },
            GroupsEvents.GetOptions(GroupsEvents.GroupDbQueryEvent));
        Assert.Equal(group.Name, read.Content!.Value.GetProperty("Name").GetString());

        var updated = await service.Rpc<UpdateGroupEvent, UpdateGroupRpcResponse>(
            new UpdateGroupEvent { TenantId = null, UserInfo = service.User, GroupId = group.Id, GroupInformation = new UpdateGroupInformation { Description = "changed" } },
            GroupsEvents.GetOptions(GroupsEvents.UpdateGroupEvent));
        Assert.Equal("changed", updated.UpdatedGroup!.Description);

        var deleted = await service.Rpc<DeleteGroupEvent, DeleteGroupRpcResponse>(
            new DeleteGroupEvent { TenantId = null, UserInfo = service.User, GroupId = group.Id }, GroupsEvents.GetOptions(GroupsEvents.DeleteGroupEvent));
        Assert.Equal(RpcResponse.ResultType.Success, deleted.Result);
        var gone = await service.Rpc<GroupDbQueryEvent, GroupDbQueryRpcResponse>(
            new GroupDbQueryEvent { TenantId = null, DbQueryType = DbQueryType.GetById, Content = ServiceFixture.Json(new { GroupId = group.Id }) },
            GroupsEvents.GetOptions(GroupsEvents.GroupDbQueryEvent));
        Assert.Equal(RpcResponse.ResultType.NotFound, gone.Result);
    }

    [Fact]
    public async Task Account_SecretIsStoredEncryptedAndReadBackDecrypted()
    {
        const string secret = """{"Username":"u","Secret":"s3cr3t-value"}""";
        var group = await service.AddGroup(Unique("destination"));
        var added = await service.Rpc<AddAccountEvent, AddAccountRpcResponse>(new AddAccountEvent
        {
            TenantId = null,
            UserInfo = service.User,
            AccountInformation = new AccountInformation
            {
                Name = Unique("account"), Description = "d", Credentials = secret, ProtocolType = ProtocolType.Smb,
                VendorType = VendorType.SmbCompatible, AutoDiscovery = false, GroupId = group.Id
            }
        }, AccountsEvents.GetOptions(AccountsEvents.AddAccountEvent));
        Assert.Equal(RpcResponse.ResultType.Success, added.Result);
        var id = added.Account!.Id;

        await using (var db = NpgsqlDataSource.Create(Environment.GetEnvironmentVariable("POSTGRESQL_URL")!))
        {
            var stored = (string?)await db.CreateCommand($"SELECT \"Credentials\" FROM accounts WHERE \"Id\" = '{id}'").ExecuteScalarAsync();
            Assert.DoesNotContain("s3cr3t-value", stored);
        }

        Assert.Equal(secret, (await GetAccount(id)).Content!.Value.GetProperty("Credentials").GetString());

        var updated = await service.Rpc<UpdateAccountEvent, UpdateAccountRpcResponse>(new UpdateAccountEvent
        {
            TenantId = null,
            UserInfo = service.User, AccountId = id, AccountInformation = new UpdateAccountInformation { Description = "changed" }
        }, AccountsEvents.GetOptions(AccountsEvents.UpdateAccountEvent));
        Assert.Equal(RpcResponse.ResultType.Success, updated.Result);
        Assert.Equal("changed", (await GetAccount(id)).Content!.Value.GetProperty("Description").GetString());

        var deleted = await service.Rpc<DeleteAccountEvent, DeleteAccountRpcResponse>(
            new DeleteAccountEvent { TenantId = null, UserInfo = service.User, AccountId = id }, AccountsEvents.GetOptions(AccountsEvents.DeleteAccountEvent));
        Assert.Equal(RpcResponse.ResultType.Success, deleted.Result);
        Assert.NotEqual(RpcResponse.ResultType.Success, (await GetAccount(id)).Result);
    }

    [Fact]
    public async Task AccountQuery_WithoutItsAccountId_AnswersTheCodesError()
    {
        var response = await service.Rpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(
            new AccountDbQueryEvent { TenantId = null, DbQueryType = DbQueryType.GetById }, AccountsEvents.GetOptions(AccountsEvents.AccountDbQueryEvent));
        Assert.Equal(RpcResponse.ResultType.Error, response.Result);
        Assert.Equal("REST_API_MSG_AN_ERROR_OCCURRED", response.ResponseKey);
    }

    [Fact]
    public async Task StorageQueries_AnswerFromTheDatabase()
    {
        var options = StoragesEvents.GetOptions(StoragesEvents.StorageDbQueryEvent);
        var count = await service.Rpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(new StorageDbQueryEvent { TenantId = null, DbQueryType = DbQueryType.CountAll }, options);
        var all = await service.Rpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(new StorageDbQueryEvent { TenantId = null, DbQueryType = DbQueryType.EnumerateAll }, options);
        Assert.Equal(count.Content!.Value.GetProperty("Count").GetInt64(), all.ListContent!.Count());

        var missing = await service.Rpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(
            new StorageDbQueryEvent { TenantId = null, DbQueryType = DbQueryType.GetById, Content = ServiceFixture.Json(new { StorageId = Guid.NewGuid().ToString() }) }, options);
        Assert.Equal("REST_API_MSG_GET_STORAGE_BY_ID_FAILED_STORAGE_NOT_FOUND", missing.ResponseKey);
    }

    private Task<AccountDbQueryRpcResponse> GetAccount(string id) =>
        service.Rpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(
            new AccountDbQueryEvent { TenantId = null, DbQueryType = DbQueryType.GetById, Content = ServiceFixture.Json(new { AccountId = id }) },
            AccountsEvents.GetOptions(AccountsEvents.AccountDbQueryEvent));
}
