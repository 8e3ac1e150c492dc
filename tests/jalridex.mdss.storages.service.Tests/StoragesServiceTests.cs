/*
 * Exercises the storages service end to end over its event bus, through one ServiceFixture that
 * xUnit shares across every test in the class. Each test creates groups, accounts or storages,
 * then sends RPC requests or publishes events and checks the replies. Where the service hands work
 * to a per-protocol service, the test subscribes to that direct queue itself and answers, so the
 * data the service forwards can be seen. Effects that come back on no reply are read straight from
 * PostgreSQL (POSTGRESQL_URL) or Redis, polling every 200 ms up to a fixed count. Fresh GUIDs keep
 * names and ids distinct so the tests do not collide in the shared database.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Npgsql;
using Xunit;

namespace jalridex.mdss.storages.service.Tests;

/// <summary>
/// IClassFixture makes xUnit build a single ServiceFixture for the whole class and pass it to the
/// primary constructor, so bus subscriptions and data made by one test stay in place for the tests
/// after it.
/// </summary>
public class StoragesServiceTests(ServiceFixture service) : IClassFixture<ServiceFixture>
{
    /// <summary>
    /// Appends a GUID in "N" format, which is 32 hex digits with no hyphens, so "group" becomes
    /// "group-" plus those digits; each call gives a name that no earlier run has used.
    /// </summary>
    private static string Unique(string name) => $"{name}-{Guid.NewGuid():N}";

    [Fact]
    public async Task Group_IsAddedReadUpdatedAndDeleted()
    {
        // The returned group supplies both the Id used by the later requests and the Name that the
        // read-back is compared against.
        var group = await service.AddGroup(Unique("group"));

        // A GetById query carries its key as JSON content, here {"GroupId": ...}, and the reply's
        // Content is a JSON element holding the group's properties.
        var read = await service.Rpc<GroupDbQueryEvent, GroupDbQueryRpcResponse>(
            new GroupDbQueryEvent { TenantId = null, DbQueryType = DbQueryType.GetById, Content = ServiceFixture.Json(new { GroupId = group.Id }) },
            GroupsEvents.GetOptions(GroupsEvents.GroupDbQueryEvent));
        Assert.Equal(group.Name, read.Content!.Value.GetProperty("Name").GetString());

        // Only Description is set in the update information, and the reply returns the saved group
        // as UpdatedGroup.
        var updated = await service.Rpc<UpdateGroupEvent, UpdateGroupRpcResponse>(
            new UpdateGroupEvent { TenantId = null, UserInfo = service.User, GroupId = group.Id, GroupInformation = new UpdateGroupInformation { Description = "changed" } },
            GroupsEvents.GetOptions(GroupsEvents.UpdateGroupEvent));
        Assert.Equal("changed", updated.UpdatedGroup!.Description);

        var deleted = await service.Rpc<DeleteGroupEvent, DeleteGroupRpcResponse>(
            new DeleteGroupEvent { TenantId = null, UserInfo = service.User, GroupId = group.Id }, GroupsEvents.GetOptions(GroupsEvents.DeleteGroupEvent));
        Assert.Equal(RpcResponse.ResultType.Success, deleted.Result);
        // The same GetById query is sent after the delete, and it must answer NotFound rather than
        // Error, which shows the row is gone and was not left behind in a failed state.
        var gone = await service.Rpc<GroupDbQueryEvent, GroupDbQueryRpcResponse>(
            new GroupDbQueryEvent { TenantId = null, DbQueryType = DbQueryType.GetById, Content = ServiceFixture.Json(new { GroupId = group.Id }) },
            GroupsEvents.GetOptions(GroupsEvents.GroupDbQueryEvent));
        Assert.Equal(RpcResponse.ResultType.NotFound, gone.Result);
    }

    [Fact]
    public async Task Account_SecretIsStoredEncryptedAndReadBackDecrypted()
    {
        // The $$ raw string keeps single braces as literal JSON and interpolates only inside {{
        // }}. The random Username makes this account's credentials differ from those of every
        // other test.
        var secret = $$"""{"Username":"{{Guid.NewGuid():N}}","Secret":"s3cr3t-value"}""";
        var group = await service.AddGroup(Unique("destination"));
        var id = await service.AddAccount(group.Id, secret);

        // The row is read directly, not through the service, to see the form in which the
        // credentials are actually persisted.
        await using (var db = NpgsqlDataSource.Create(Environment.GetEnvironmentVariable("POSTGRESQL_URL")!))
        {
            var stored = (string?)await db.CreateCommand($"SELECT \"Credentials\" FROM accounts WHERE \"Id\" = '{id}'").ExecuteScalarAsync();
            // The secret text must not appear in the stored column, so the service has to
            // transform the credentials before saving them.
            Assert.DoesNotContain("s3cr3t-value", stored);
        }

        // Reading back through the service must return the exact original JSON string, so the
        // stored value decrypts back to its input.
        Assert.Equal(secret, (await GetAccount(id)).Content!.Value.GetProperty("Credentials").GetString());

        // This update sets only Description, and the next check reads it back through the service.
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
        // After the delete, any result other than Success is accepted for the lookup.
        Assert.NotEqual(RpcResponse.ResultType.Success, (await GetAccount(id)).Result);
    }

    [Fact]
    public async Task AccountQuery_WithoutItsAccountId_AnswersTheCodesError()
    {
        // The query has no Content and therefore no AccountId. The service answers Error with its
        // generic message key instead of failing without a reply.
        var response = await service.Rpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(
            new AccountDbQueryEvent { TenantId = null, DbQueryType = DbQueryType.GetById }, AccountsEvents.GetOptions(AccountsEvents.AccountDbQueryEvent));
        Assert.Equal(RpcResponse.ResultType.Error, response.Result);
        Assert.Equal("REST_API_MSG_AN_ERROR_OCCURRED", response.ResponseKey);
    }

    [Fact]
    public async Task StorageQueries_AnswerFromTheDatabase()
    {
        // All three queries below go through the same bus options, because one event type carries
        // every query kind and DbQueryType selects among them.
        var options = StoragesEvents.GetOptions(StoragesEvents.StorageDbQueryEvent);
        var count = await service.Rpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(new StorageDbQueryEvent { TenantId = null, DbQueryType = DbQueryType.CountAll }, options);
        var all = await service.Rpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(new StorageDbQueryEvent { TenantId = null, DbQueryType = DbQueryType.EnumerateAll }, options);
        // The count reply holds a "Count" property and the enumerate reply a list. They agree only
        // if no storage is added or removed between the two calls.
        Assert.Equal(count.Content!.Value.GetProperty("Count").GetInt64(), all.ListContent!.Count());

        // A freshly generated id matches no row, so the service answers with its storage-not-found
        // message key.
        var missing = await service.Rpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(
            new StorageDbQueryEvent { TenantId = null, DbQueryType = DbQueryType.GetById, Content = ServiceFixture.Json(new { StorageId = Guid.NewGuid().ToString() }) }, options);
        Assert.Equal("REST_API_MSG_GET_STORAGE_BY_ID_FAILED_STORAGE_NOT_FOUND", missing.ResponseKey);
    }

    [Fact]
    public async Task ImportedGroup_IsStoredUnderItsOwnId()
    {
        // The caller chooses the Id here. Reading the group back by that same Id shows the import
        // kept it rather than assigning a new one.
        var group = new GroupDto { Id = Guid.NewGuid().ToString(), Name = Unique("imported"), Description = "d" };
        var imported = await service.Rpc<ImportGroupEvent, ImportGroupRpcResponse>(
            new ImportGroupEvent { TenantId = null, UserInfo = service.User, Group = group }, GroupsEvents.GetOptions(GroupsEvents.ImportGroupEvent));
        Assert.Equal(RpcResponse.ResultType.Success, imported.Result);

        var read = await service.Rpc<GroupDbQueryEvent, GroupDbQueryRpcResponse>(
            new GroupDbQueryEvent { TenantId = null, DbQueryType = DbQueryType.GetById, Content = ServiceFixture.Json(new { GroupId = group.Id }) },
            GroupsEvents.GetOptions(GroupsEvents.GroupDbQueryEvent));
        Assert.Equal(group.Name, read.Content!.Value.GetProperty("Name").GetString());
    }

    [Fact]
    public async Task Storage_TakesTheTestedStatus_AndListsItsContentThroughItsProtocolService()
    {
        var group = await service.AddGroup(Unique("group"));
        var secret = $$"""{"Username":"{{Guid.NewGuid():N}}","Secret":"s"}""";
        var accountId = await service.AddAccount(group.Id, secret);
        // The storage row is inserted directly with Status 0 and linked to the new group and
        // account.
        var storageId = await InsertStorage(group.Id, accountId);
        await using var db = NpgsqlDataSource.Create(Environment.GetEnvironmentVariable("POSTGRESQL_URL")!);

        // This is the event a protocol service publishes when it finishes testing a storage. It
        // has no reply, so the new status can only be seen by polling the table.
        await service.Bus.Publish(new TestStorageFinishedEvent
        {
            TenantId = null, StorageId = storageId, StorageStatus = new StorageStatus { StatusType = (int)StorageStatusType.Operational, Message = "ok" }
        }, StoragesEvents.GetOptions(StoragesEvents.TestStorageFinishedEvent));
        object? status = null;
        // Up to 50 reads, 200 ms apart, about 10 seconds in all. The delay sits in the loop's
        // increment clause, so it runs only after a read that did not match. Equals compares the
        // boxed value read with the int, and the loop ends on the first match.
        for (var i = 0; i < 50 && !Equals(status, (int)StorageStatusType.Operational); i++, await Task.Delay(200))
            status = await db.CreateCommand($"SELECT \"Status\" FROM storages WHERE \"Id\" = '{storageId}'").ExecuteScalarAsync();
        Assert.Equal((int)StorageStatusType.Operational, status);

        // The test answers on the SMB queue for content enumeration and returns, as the one item's
        // Name, the account credentials the service put into the request, so the test can see what
        // was forwarded.
        await service.Bus.SubscribeRpc<EnumerateStorageContentEvent, EnumerateStorageContentRpcResponse>(
            StoragesEvents.GetDirectEventBusOptions("enumerate_storage_content_Smb_queue", "storages_specific_storage", "enumerate_storage_content_Smb"),
            (e, _) => Task.FromResult(new EnumerateStorageContentRpcResponse
                { Result = RpcResponse.ResultType.Success, ContentCollection = [ServiceFixture.Json(new { Name = e.AccountMessage.Credentials })] }));
        // The request names only the storage. Reaching the SMB responder with credentials means
        // the service resolved the storage's account and protocol on its own.
        var content = await service.Rpc<EnumerateStorageContentRequestEvent, EnumerateStorageContentRequestRpcResponse>(
            new EnumerateStorageContentRequestEvent { TenantId = null, StorageId = storageId, Content = ServiceFixture.Json(new { }) },
            StoragesEvents.GetOptions(StoragesEvents.EnumerateStorageContentRequestEvent));
        // Single also asserts there is exactly one item, and its Name must equal the decrypted
        // secret, not the stored form.
        Assert.Equal(secret, content.ContentCollection!.Single().GetProperty("Name").GetString());
    }

    [Fact]
    public async Task AddedStorage_ValidatedByItsProtocolService_IsStoredAndFoundByName_AndTestedAgainWhenEditedOrItsAccountsCredentialsChange()
    {
        var group = await service.AddGroup(Unique("group"));
        var secret = $$"""{"Username":"{{Guid.NewGuid():N}}","Secret":"s"}""";
        var accountId = await service.AddAccount(group.Id, secret);
        // The protocol service tests each storage with the account's credentials and reports them back as its status message.
        await service.Bus.Subscribe<TestStoragesSpecificEvent>(
            StoragesEvents.GetDirectEventBusOptions("test_storages_Smb_queue", "storages_specific_storage", "test_storages_Smb"),
            async (e, _) =>
            {
                // One finished event is published for each storage in the batch, with the
                // credentials the service sent as the status message. StatusOnceTested waits on
                // that message.
                foreach (var storage in e.StoragesMessage)
                    await service.Bus.Publish(new TestStorageFinishedEvent { TenantId = null, StorageId = storage.Id, StorageStatus = new StorageStatus { StatusType = (int)StorageStatusType.Operational, Message = e.AccountMessage.Credentials } },
                        StoragesEvents.GetOptions(StoragesEvents.TestStorageFinishedEvent));
            });
        // The create responder echoes the requested fields and leaves Id empty. The test therefore
        // takes the stored id from the by-name query further down, not from this reply.
        await service.Bus.SubscribeRpc<CreateStorageEvent, CreateStorageRpcResponse>(
            StoragesEvents.GetDirectEventBusOptions("create_storage_Smb_queue", "storages_specific_storage", "create_storage_Smb"),
            (e, _) => Task.FromResult(new CreateStorageRpcResponse
            {
                Result = RpcResponse.ResultType.Success,
                StorageMessage = new StorageMessage
                {
                    Id = "", Name = e.StorageInformation.Name, Source = e.StorageInformation.Source, StorageFunctionality = e.StorageInformation.StorageFunctionality,
                    StorageType = new StorageType("SMB", 0, (int)e.ProtocolType, (int)e.StorageInformation.VendorType),
                    StorageStatus = e.StorageInformation.StorageStatus, AccountId = e.StorageInformation.AccountId, GroupId = e.StorageInformation.GroupId
                }
            }));

        // The unique name lets the GetByName query below match only this storage.
        var name = Unique("storage");
        var added = await service.Rpc<AddStorageEvent, AddStorageRpcResponse>(new AddStorageEvent
        {
            TenantId = null, UserInfo = service.User,
            StorageInformation = new CreateStorageInformation
            {
                Name = name, Source = """{"Path":"/share"}""", StorageFunctionality = "{}", VendorType = VendorType.SmbCompatible,
                ProtocolType = ProtocolType.Smb, GroupId = group.Id, AccountId = accountId, StorageStatus = new StorageStatus { StatusType = 0 }
            }
        }, StoragesEvents.GetOptions(StoragesEvents.AddStorageEvent));
        Assert.Equal(RpcResponse.ResultType.Success, added.Result);

        var found = await service.Rpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(
            new StorageDbQueryEvent { TenantId = null, DbQueryType = DbQueryType.GetByName, Content = ServiceFixture.Json(new { Name = name }) },
            StoragesEvents.GetOptions(StoragesEvents.StorageDbQueryEvent));
        // The stored storage must keep the account chosen at creation.
        Assert.Equal(accountId, found.Content!.Value.GetProperty("AccountId").GetString());
        var storageId = found.Content!.Value.GetProperty("Id").GetString();
        // The wait ends when the status message equals the secret. Only the test-storages
        // responder above writes that message, so a match shows the service sent the storage for
        // testing with this account's decrypted credentials.
        Assert.Equal(((int)StorageStatusType.Operational, secret), await StatusOnceTested(storageId!, secret));

        // An edit, validated by the protocol service, saves it NotTested, and it is tested again.
        await service.Bus.SubscribeRpc<EditStorageEvent, EditStorageRpcResponse>(
            StoragesEvents.GetDirectEventBusOptions("edit_storage_Smb_queue", "storages_specific_storage", "edit_storage_Smb"),
            (e, _) => { e.Storage.Name = e.StorageInformation.Name; return Task.FromResult(new EditStorageRpcResponse { Result = RpcResponse.ResultType.Success, UpdatedStorage = e.Storage }); });
        // The edit changes the name and keeps the same account. The edit responder copies the new
        // name onto the storage it returns.
        var edited = await service.Rpc<UpdateStorageEvent, UpdateStorageRpcResponse>(new UpdateStorageEvent
        {
            TenantId = null, UserInfo = service.User, StorageId = storageId!,
            StorageInformation = new StorageInformation
            {
                Name = name + "-edited", StorageFunctionality = "{}", VendorType = VendorType.SmbCompatible, ProtocolType = ProtocolType.Smb,
                AccountId = accountId, StorageStatus = new StorageStatus { StatusType = 0 }
            }
        }, StoragesEvents.GetOptions(StoragesEvents.UpdateStorageEvent));
        Assert.Equal(RpcResponse.ResultType.Success, edited.Result);
        Assert.Equal(((int)StorageStatusType.Operational, secret), await StatusOnceTested(storageId!, secret));

        // A new secret that differs from the old one, so a later status message equal to it can
        // only come from a test run after the account update.
        var newSecret = $$"""{"Username":"{{Guid.NewGuid():N}}","Secret":"changed"}""";
        // The account update replaces its credentials, and the storage linked to this account is
        // expected to be tested again with them.
        var updated = await service.Rpc<UpdateAccountEvent, UpdateAccountRpcResponse>(new UpdateAccountEvent
        {
            TenantId = null, UserInfo = service.User, AccountId = accountId,
            AccountInformation = new UpdateAccountInformation { Credentials = newSecret, ProtocolType = ProtocolType.Smb, VendorType = VendorType.SmbCompatible }
        }, AccountsEvents.GetOptions(AccountsEvents.UpdateAccountEvent));
        Assert.Equal(RpcResponse.ResultType.Success, updated.Result);
        Assert.Equal(((int)StorageStatusType.Operational, newSecret), await StatusOnceTested(storageId!, newSecret));
    }

    /// <summary>
    /// Polls the storage row up to 150 times, 200 ms apart, about 30 seconds, until StatusMessage
    /// equals the expected text. It returns the last pair read, or (0, null) if the row was never
    /// found. A timeout shows up at the caller as a tuple that does not match, not as an exception.
    /// </summary>
    private static async Task<(int, string?)> StatusOnceTested(string storageId, string message)
    {
        await using var db = NpgsqlDataSource.Create(Environment.GetEnvironmentVariable("POSTGRESQL_URL")!);
        (int, string?) status = default;
        for (var i = 0; i < 150 && status.Item2 != message; i++, await Task.Delay(200))
        {
            await using var reader = await db.CreateCommand($"SELECT \"Status\", \"StatusMessage\" FROM storages WHERE \"Id\" = '{storageId}'").ExecuteReaderAsync();
            // A database NULL message becomes null, and null never equals the expected text, so
            // the loop keeps polling.
            if (await reader.ReadAsync()) status = (reader.GetInt32(0), reader.IsDBNull(1) ? null : reader.GetString(1));
        }
        return status;
    }

    [Fact]
    public async Task ReEncryption_StagesCredentialsInTheTemporaryColumn_AndRollbackDropsIt()
    {
        var group = await service.AddGroup(Unique("group"));
        var secret = $$"""{"Username":"{{Guid.NewGuid():N}}","Secret":"s"}""";
        var id = await service.AddAccount(group.Id, secret);
        // The saga id links the acknowledgement to this run. Acknowledgements from other sagas
        // that reach the same queue are ignored.
        var sagaId = Guid.NewGuid().ToString();
        // TrySetResult, unlike SetResult, does not throw if a second matching acknowledgement
        // arrives after the first.
        var acknowledged = new TaskCompletionSource<DataReEncryptionAcknowledgedEvent>();
        // The subscription is made before the command is published, so an acknowledgement that
        // arrives early is not missed.
        await service.Bus.Subscribe<DataReEncryptionAcknowledgedEvent>(
            StoragesEvents.GetDirectEventBusOptions("data_re_encryption_acknowledged_queue", "encryption_acknowledged", "data_re_encryption_acknowledged"),
            (e, _) => { if (e.SagaId == sagaId) acknowledged.TrySetResult(e); return Task.CompletedTask; });

        await service.Bus.Publish(new ReEncryptAccountsEvent { TenantId = null, Id = Guid.NewGuid().ToString(), SagaId = sagaId, NewKey = "new-pass-phrase" },
            StoragesEvents.GetOptions(StoragesEvents.ReEncryptAccountsEvent));
        // WaitAsync throws a TimeoutException if no matching acknowledgement arrives within 30
        // seconds.
        var acknowledgement = await acknowledged.Task.WaitAsync(TimeSpan.FromSeconds(30));
        // The acknowledgement must come from the service name "Accounts" and report success.
        Assert.Equal(("Accounts", true), (acknowledgement.ServiceName, acknowledgement.IsSuccess));
        await using (var db = NpgsqlDataSource.Create(Environment.GetEnvironmentVariable("POSTGRESQL_URL")!))
        {
            // The row is selected with the positional $1 parameter, filled from the one parameter
            // added next.
            await using var staged = db.CreateCommand("SELECT \"Credentials_reencrypted_temp\" FROM accounts WHERE \"Id\" = $1");
            staged.Parameters.Add(new NpgsqlParameter { Value = id });
            // The staged value is Base64 ciphertext. Decrypting it with an AES instance built from
            // the new pass phrase must yield the original JSON, so the credentials were decrypted
            // with the current key and encrypted again with the new one.
            Assert.Equal(secret, new ManagedAesFactory().CreateManagedAes("new-pass-phrase").DecryptUtf8FromBase64((string)(await staged.ExecuteScalarAsync())!));
        }

        // After rollback, information_schema is checked, not the value, because the temporary
        // column must be dropped, not merely cleared.
        await service.Bus.Publish(new RollbackAccountsEvent { TenantId = null, Id = Guid.NewGuid().ToString() },
            StoragesEvents.GetOptions(StoragesEvents.RollbackAccountsEvent));
        // Polls up to 50 times, 200 ms apart, while the column still exists. The assertion after
        // it fails if the column outlives that window.
        for (var i = 0; i < 50 && await TemporaryColumnExists(); i++) await Task.Delay(200);
        Assert.False(await TemporaryColumnExists());
    }

    [Fact]
    public async Task ReEncryption_Promote_RemovesTheAccountCachedAgainSinceStaging()
    {
        var group = await service.AddGroup(Unique("group"));
        var id = await service.AddAccount(group.Id, $$"""{"Username":"{{Guid.NewGuid():N}}","Secret":"s"}""");
        // One GUID serves as both the command's Id and its SagaId, and the events table is then
        // searched by that Id.
        var eventId = Guid.NewGuid().ToString();
        // Re-encrypted to the same pass-phrase, so the accounts of the other tests stay readable.
        await service.Bus.Publish(new ReEncryptAccountsEvent { TenantId = null, Id = eventId, SagaId = eventId, NewKey = Environment.GetEnvironmentVariable("MDSS_AES_PASSPHRASE")! },
            StoragesEvents.GetOptions(StoragesEvents.ReEncryptAccountsEvent));
        // The acknowledgement is stored under the command's id once every account is staged.
        await using var db = NpgsqlDataSource.Create(Environment.GetEnvironmentVariable("POSTGRESQL_URL")!);
        await using var count = db.CreateCommand("SELECT count(*) FROM events WHERE \"Id\" = $1");
        count.Parameters.AddWithValue(eventId);
        // count(*) comes back as a bigint, that is a long, so the loop keeps waiting while it
        // reads 0L, for up to 150 tries.
        for (var i = 0; i < 150 && await count.ExecuteScalarAsync() is 0L; i++) await Task.Delay(200);
        // Reading the account through the service after staging caches it again under "Account-"
        // plus its id, which is the key the promote must remove.
        await GetAccount(id);

        await service.Bus.Publish(new PromoteAccountsEvent { TenantId = null, Id = Guid.NewGuid().ToString() }, StoragesEvents.GetOptions(StoragesEvents.PromoteAccountsEvent));
        // The test connects with the same cache connection string the service's caching settings
        // supply, so it looks at the same keys.
        using var redis = await StackExchange.Redis.ConnectionMultiplexer.ConnectAsync(jalridex.mdss.caching.CacheServerSettings.GetCacheConnectionString());
        // Polls up to 50 times, 200 ms apart, until the cached account key is gone.
        for (var i = 0; i < 50 && await redis.GetDatabase().KeyExistsAsync($"Account-{id}"); i++) await Task.Delay(200);
        Assert.False(await redis.GetDatabase().KeyExistsAsync($"Account-{id}"));
    }

    [Fact]
    public async Task DeletedStorage_NotUsedByAnyWorkflow_LeavesTheDatabase_AndAnEditedOneDriveOneIsSaved_WhileAMoveWithoutUserIdKeepsItsDestination()
    {
        var group = await service.AddGroup(Unique("group"));
        var accountId = await service.AddAccount(group.Id, $$"""{"Username":"{{Guid.NewGuid():N}}","Secret":"s"}""");
        // One storage is to be deleted freely. The other is referenced below as a move
        // destination.
        var (storageId, destinationId) = (await InsertStorage(group.Id, accountId), await InsertStorage(group.Id, accountId));
        // A Move to S3, SMB, Box or OSS has no UserId: only a OneDrive destination sets one.
        var move = new RemediationDto { Id = "r", WorkflowId = "w", IsEnabled = true, Type = RemediationType.BlockedFileRemediation, HandlingType = RemediationHandlingType.Move,
            Configuration = $$"""{"DestinationStorageInformation":{"Id":"{{destinationId}}"},"DestinationAccountInformation":{},"UserId":null}""" };
        // The test answers as the workflows service with one workflow whose single Move
        // remediation points at destinationId.
        await service.Bus.SubscribeRpc<GetMultipleWorkflowsEvent, GetMultipleWorkflowsResponse>(WorkflowsEvents.GetOptions(WorkflowsEvents.GetMultipleWorkflow),
            (_, _) => Task.FromResult(new GetMultipleWorkflowsResponse { Result = RpcResponse.ResultType.Success,
                Workflows = [new() { Id = "w", Name = "w", IsIdentityScanningEnabled = false, Filters = null!, Remediations = [move] }] }));
        // The scheduled-scan lookup answers NotFound, so no scan references either storage.
        await service.Bus.SubscribeRpc<ScheduledScanDbQueryEvent, GetScheduledScanQueryEventRpcResponse>(ScanEvents.GetOptions(ScanEvents.GetScheduledScanQueryDb),
            (_, _) => Task.FromResult(new GetScheduledScanQueryEventRpcResponse { Result = RpcResponse.ResultType.NotFound }));

        // No workflow names storageId, so its delete succeeds.
        var deleted = await service.Rpc<DeleteStorageEvent, DeleteStorageRpcResponse>(
            new DeleteStorageEvent { TenantId = null, UserInfo = service.User, StorageId = storageId }, StoragesEvents.GetOptions(StoragesEvents.DeleteStorageEvent));
        Assert.Equal(RpcResponse.ResultType.Success, deleted.Result);

        await using var db = NpgsqlDataSource.Create(Environment.GetEnvironmentVariable("POSTGRESQL_URL")!);
        // count(*) arrives as a long, hence 0L. Comparing with the int 0 would fail.
        Assert.Equal(0L, await db.CreateCommand($"SELECT count(*) FROM storages WHERE \"Id\" = '{storageId}'").ExecuteScalarAsync());
        // destinationId appears in the move's configuration even though that move has a null
        // UserId, and the delete is refused with the destination-in-use message key.
        var refused = await service.Rpc<DeleteStorageEvent, DeleteStorageRpcResponse>(
            new DeleteStorageEvent { TenantId = null, UserInfo = service.User, StorageId = destinationId }, StoragesEvents.GetOptions(StoragesEvents.DeleteStorageEvent));
        Assert.Equal("REST_API_MSG_FAILED_TO_DELETE_STORAGE_USED_AS_DESTINATION", refused.ResponseKey);

        // An edited OneDrive storage is checked against the workflows' destinations before it is saved.
        var oneDriveId = await InsertStorage(group.Id, accountId, ProtocolType.GraphSdk, VendorType.OneDrive);
        // The GraphSdk edit responder returns the storage unchanged. The check here is only that
        // the update succeeds once the destination check has run.
        await service.Bus.SubscribeRpc<EditStorageEvent, EditStorageRpcResponse>(
            StoragesEvents.GetDirectEventBusOptions("edit_storage_GraphSdk_queue", "storages_specific_storage", "edit_storage_GraphSdk"),
            (e, _) => Task.FromResult(new EditStorageRpcResponse { Result = RpcResponse.ResultType.Success, UpdatedStorage = e.Storage }));
        var edited = await service.Rpc<UpdateStorageEvent, UpdateStorageRpcResponse>(new UpdateStorageEvent
        {
            TenantId = null, UserInfo = service.User, StorageId = oneDriveId,
            StorageInformation = new StorageInformation
            {
                Name = Unique("onedrive"), StorageFunctionality = "{}", VendorType = VendorType.OneDrive, ProtocolType = ProtocolType.GraphSdk,
                AccountId = accountId, StorageStatus = new StorageStatus { StatusType = 0 }
            }
        }, StoragesEvents.GetOptions(StoragesEvents.UpdateStorageEvent));
        Assert.Equal(RpcResponse.ResultType.Success, edited.Result);
    }

    [Fact]
    public async Task EditedName_WithANewGroupAndNoAccount_IsValidatedAndSavedWithTheGroup()
    {
        // The storage starts in the first group, and the edit moves it into the second.
        var (group, other) = (await service.AddGroup(Unique("group")), await service.AddGroup(Unique("group")));
        var accountId = await service.AddAccount(group.Id, $$"""{"Username":"{{Guid.NewGuid():N}}","Secret":"s"}""");
        // Inserted as an AwsSdk storage with the AmazonS3 vendor type, so the edit is routed to
        // the AwsSdk queue.
        var storageId = await InsertStorage(group.Id, accountId, ProtocolType.AwsSdk, VendorType.AmazonS3);
        // The protocol service takes the requested name and group, as 029's responder does.
        await service.Bus.SubscribeRpc<EditStorageEvent, EditStorageRpcResponse>(
            StoragesEvents.GetDirectEventBusOptions("edit_storage_AwsSdk_queue", "storages_specific_storage", "edit_storage_AwsSdk"),
            (e, _) => { (e.Storage.Name, e.Storage.GroupId) = (e.StorageInformation.Name, e.StorageInformation.GroupId!);
                return Task.FromResult(new EditStorageRpcResponse { Result = RpcResponse.ResultType.Success, UpdatedStorage = e.Storage }); });
        var name = Unique("renamed");

        // StorageInformation carries no AccountId. The edit must still succeed and save the new
        // group.
        var edited = await service.Rpc<UpdateStorageEvent, UpdateStorageRpcResponse>(new UpdateStorageEvent
        {
            TenantId = null, UserInfo = service.User, StorageId = storageId,
            StorageInformation = new StorageInformation
            {
                Name = name, GroupId = other.Id, StorageFunctionality = "{}", VendorType = VendorType.AmazonS3, ProtocolType = ProtocolType.AwsSdk,
                StorageStatus = new StorageStatus { StatusType = 0 }
            }
        }, StoragesEvents.GetOptions(StoragesEvents.UpdateStorageEvent));

        Assert.Equal(RpcResponse.ResultType.Success, edited.Result);
        await using var db = NpgsqlDataSource.Create(Environment.GetEnvironmentVariable("POSTGRESQL_URL")!);
        await using var read = db.CreateCommand("SELECT \"Name\", \"GroupId\" FROM storages WHERE \"Id\" = $1");
        read.Parameters.Add(new NpgsqlParameter { Value = storageId });
        await using var row = await read.ExecuteReaderAsync();
        Assert.True(await row.ReadAsync());
        // Both the new name and the new group must be in the row, read directly from the table.
        Assert.Equal((name, other.Id), (row.GetString(0), row.GetString(1)));
    }

    /// <summary>
    /// Writes a storage row straight into the table, with no protocol-service validation, and
    /// returns its new id. TypeName "SMB", CategoryType 0 and Status 0 are fixed whatever the
    /// protocol and vendor are, and Source and StorageFunctionality are empty JSON objects.
    /// </summary>
    private static async Task<string> InsertStorage(string groupId, string accountId, ProtocolType protocolType = ProtocolType.Smb, VendorType vendorType = VendorType.SmbCompatible)
    {
        var storageId = Guid.NewGuid().ToString();
        await using var db = NpgsqlDataSource.Create(Environment.GetEnvironmentVariable("POSTGRESQL_URL")!);
        // In VALUES, $6 and $7 appear before $4 and $5 so that each value lines up with its column
        // in the column list.
        await using var insert = db.CreateCommand("""
            INSERT INTO storages ("Id","Name","ClientId","Source","StorageFunctionality","TypeName","CategoryType","ProtocolType","VendorType","Status","GroupId","AccountId","CreatedAt","LastUpdated")
            VALUES ($1,$2,$3,'{}','{}','SMB',0,$6,$7,0,$4,$5,now(),now())
            """);
        // The array order sets the positional numbering: $1 id, $2 name, $3 ClientId, $4 group, $5
        // account, $6 protocol, $7 vendor. Reordering it would put values in the wrong columns.
        foreach (var value in new object[] { storageId, Unique("storage"), Guid.NewGuid().ToString(), groupId, accountId, (int)protocolType, (int)vendorType })
            insert.Parameters.Add(new NpgsqlParameter { Value = value });
        await insert.ExecuteNonQueryAsync();
        return storageId;
    }

    /// <summary>
    /// Checks the schema catalog for the temporary credentials column on the accounts table.
    /// count(*) arrives as a long, and any other result type counts as not existing.
    /// </summary>
    private static async Task<bool> TemporaryColumnExists()
    {
        await using var db = NpgsqlDataSource.Create(Environment.GetEnvironmentVariable("POSTGRESQL_URL")!);
        return await db.CreateCommand("SELECT count(*) FROM information_schema.columns WHERE table_name = 'accounts' AND column_name = 'Credentials_reencrypted_temp'")
            .ExecuteScalarAsync() is long and > 0;
    }

    [Fact]
    public async Task AccountAutodiscovery_SendsTheAccountToItsProtocolService()
    {
        // A fresh id that is never added to the database. It serves only to pick out this test's
        // event among those forwarded to the queue.
        var accountId = Guid.NewGuid().ToString();
        var processing = new TaskCompletionSource<ProcessAccountStorageUnitsEvent>();
        await service.Bus.Subscribe<ProcessAccountStorageUnitsEvent>(
            StoragesEvents.GetDirectEventBusOptions("process_account_storage_units_Smb_queue", "storages_specific_storage", "process_account_storage_units_Smb"),
            (e, _) => { if (e.AccountId == accountId) processing.TrySetResult(e); return Task.CompletedTask; });

        // ProtocolType Smb should route the forwarded event to the
        // process_account_storage_units_Smb queue subscribed above.
        await service.Bus.Publish(new StartAccountAutodiscoveryEvent
        {
            TenantId = null, AccountId = accountId, ProtocolType = ProtocolType.Smb, Credentials = "c", GroupId = "g"
        }, AccountsEvents.GetOptions(AccountsEvents.StartAccountAutodiscoveryEvent));

        var sent = await processing.Task.WaitAsync(TimeSpan.FromSeconds(30));
        // The forwarded event must carry the credentials and group exactly as published.
        Assert.Equal(("c", "g"), (sent.Credentials, sent.GroupId));
    }

    [Fact]
    public async Task AccountStorageUnits_AreListedByItsProtocolService_WithTheDecryptedCredentials()
    {
        var group = await service.AddGroup(Unique("group"));
        var secret = $$"""{"Username":"{{Guid.NewGuid():N}}","Secret":"s"}""";
        var accountId = await service.AddAccount(group.Id, secret);
        // The test answers as the SMB service and echoes the credentials it received as the one
        // unit's Name.
        await service.Bus.SubscribeRpc<EnumerateAccountAvailableStorageUnitsEvent, EnumerateAccountAvailableStorageUnitsRpcResponse>(
            StoragesEvents.GetDirectEventBusOptions("enumerate_account_available_storage_units_Smb_queue", "storages_specific_storage", "enumerate_account_available_storage_units_Smb"),
            (e, _) => Task.FromResult(new EnumerateAccountAvailableStorageUnitsRpcResponse
                { Result = RpcResponse.ResultType.Success, ContentCollection = [ServiceFixture.Json(new { Name = e.Credentials })] }));

        var units = await service.Rpc<EnumerateAccountAvailableStorageUnitsRequestEvent, EnumerateAccountAvailableStorageUnitsRequestRpcResponse>(
            new EnumerateAccountAvailableStorageUnitsRequestEvent { TenantId = null, AccountId = accountId },
            AccountsEvents.GetOptions(AccountsEvents.EnumerateAccountAvailableStorageUnitsRequestEvent));
        // The echoed value equals the original secret, so the service sent decrypted credentials,
        // not the stored form.
        Assert.Equal(secret, units.ContentCollection!.Single().GetProperty("Name").GetString());
    }

    [Fact]
    public async Task StoragePartition_IsValidatedByItsProtocolService()
    {
        // The responder treats a partition as valid only if it is not already in the request's
        // list of existing partitions.
        await service.Bus.SubscribeRpc<ValidateStoragePartitionEvent, ValidateStoragePartitionRpcResponse>(
            StoragesEvents.GetDirectEventBusOptions("validate_storage_partition_Smb_queue", "storages_specific_storage", "validate_storage_partition_Smb"),
            (e, _) => Task.FromResult(new ValidateStoragePartitionRpcResponse
                { Result = RpcResponse.ResultType.Success, IsValid = !e.ExistingStoragePartitions.Contains(e.StoragePartition!) }));

        // The service relays the request to the queue chosen by ProtocolType and returns the
        // responder's IsValid. The existing list always holds "taken".
        async Task<bool> IsValid(string partition) => (await service.Rpc<ValidateStoragePartitionEvent, ValidateStoragePartitionRpcResponse>(
            new ValidateStoragePartitionEvent { TenantId = null, StorageId = "s", StoragePartition = partition, ExistingStoragePartitions = ["taken"], ProtocolType = ProtocolType.Smb },
            StoragesEvents.GetOptions(StoragesEvents.ValidateStoragePartitionEvent))).IsValid;
        // "free" is not in the list, so it is valid, while "taken" matches the existing entry and
        // is rejected.
        Assert.True(await IsValid("free"));
        Assert.False(await IsValid("taken"));
    }

    [Fact]
    public async Task DiscoveredStorage_IsSentToItsProtocolServiceForValidation()
    {
        var name = Unique("discovered");
        // The name is unique to this test, so the subscription below completes only on this
        // request's validation.
        var validation = new TaskCompletionSource<ValidateStorageEvent>();
        await service.Bus.Subscribe<ValidateStorageEvent>(
            StoragesEvents.GetDirectEventBusOptions("validate_storage_Smb_queue", "storages_specific_storage", "validate_storage_Smb"),
            (e, _) => { if (e.StorageInformation.Name == name) validation.TrySetResult(e); return Task.CompletedTask; });

        // This is published, not sent as an RPC, and the service should pass it on as a
        // ValidateStorageEvent on the SMB queue.
        await service.Bus.Publish(new AddStorageRequestEvent
        {
            TenantId = null, GroupId = "g", AccountId = "a",
            StorageInformation = new StorageInformation
            {
                Name = name, StorageFunctionality = "{}", VendorType = VendorType.SmbCompatible, ProtocolType = ProtocolType.Smb,
                StorageStatus = new StorageStatus { StatusType = 0 }
            }
        }, StoragesEvents.GetOptions(StoragesEvents.AddStorageRequest));

        var sent = await validation.Task.WaitAsync(TimeSpan.FromSeconds(30));
        // The AccountId given at the top level of the request must reach the forwarded validation
        // event.
        Assert.Equal("a", sent.AccountId);
    }

    /// <summary>
    /// Reads an account through the service by id. Tests use it to see the decrypted credentials
    /// and updated fields, and the promote test uses it to get the account cached again.
    /// </summary>
    private Task<AccountDbQueryRpcResponse> GetAccount(string id) =>
        service.Rpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(
            new AccountDbQueryEvent { TenantId = null, DbQueryType = DbQueryType.GetById, Content = ServiceFixture.Json(new { AccountId = id }) },
            AccountsEvents.GetOptions(AccountsEvents.AccountDbQueryEvent));
}
