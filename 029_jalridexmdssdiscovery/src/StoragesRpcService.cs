using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;
using Storages = jalridex.mdss.storages;

namespace jalridex.mdss.discovery;

/// <summary>
/// Answers, for one worker's protocol, the RPCs the storages service (060) sends on "storages_specific_storage": a new
/// storage is accepted (or an edited one updated) when its connection test passes, a stored one is tested again, and a
/// storage is unique when no other storage of the same vendor points at the same location. Each worker reads its own
/// storage message from the storage's source and the account's credentials.
/// </summary>
public abstract class StoragesRpcService(EventBusServiceBase eventBusService, ITestStorageConnectionService testStorageConnectionService,
    StorageProtocolType protocolType, int categoryType) : IHostedService
{
    private const string Exchange = "storages_specific_storage";

    protected abstract StorageMessage? Read(string name, string source, string credentials);

    protected virtual bool SameLocation(Storages.StorageMessage storage, Storages.StorageMessage other) =>
        JToken.DeepEquals(JToken.Parse(storage.Source), JToken.Parse(other.Source));

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        await eventBusService.SubscribeRpc<Storages.CreateStorageEvent, Storages.CreateStorageRpcResponse>(Options(Storages.StoragesEvents.CreateStorageEventRoutingKeyPrefix), CreateStorage, cancellationToken).ConfigureAwait(false);
        await eventBusService.SubscribeRpc<Storages.TestingStorageConnectionEvent, Storages.TestingStorageConnectionRpcResponse>(Options(Storages.StoragesEvents.TestingStorageConnectionPrefix), TestStorageConnection, cancellationToken).ConfigureAwait(false);
        await eventBusService.SubscribeRpc<Storages.EditStorageEvent, Storages.EditStorageRpcResponse>(Options(Storages.StoragesEvents.EditStorageEventRoutingKeyPrefix), EditStorage, cancellationToken).ConfigureAwait(false);
        await eventBusService.SubscribeRpc<Storages.VerifyStorageUniquenessEvent, Storages.VerifyStorageUniquenessRpcResponse>(Options(Storages.StoragesEvents.VerifyStorageUniquenessEventRoutingKeyPrefix), VerifyStorageUniqueness, cancellationToken).ConfigureAwait(false);
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public async Task<Storages.CreateStorageRpcResponse> CreateStorage(Storages.CreateStorageEvent request, CancellationToken cancellationToken)
    {
        var information = request.StorageInformation;
        var test = await Test(information.Name, information.Source, request.AccountMessage.Credentials, cancellationToken).ConfigureAwait(false);
        if (test.Result != RpcResponse.ResultType.Success)
        {
            return new Storages.CreateStorageRpcResponse { Result = test.Result, ResponseKey = test.ResponseKey, ResponseMessage = test.ResponseMessage };
        }

        return new Storages.CreateStorageRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            StorageMessage = new Storages.StorageMessage
            {
                Id = Guid.NewGuid().ToString(), Name = information.Name, Source = information.Source, StorageFunctionality = information.StorageFunctionality,
                StorageType = new Storages.StorageType(information.VendorType.ToString(), categoryType, (int)information.ProtocolType, (int)information.VendorType),
                StorageStatus = information.StorageStatus, AccountId = information.AccountId, GroupId = information.GroupId, WorkflowId = information.WorkflowId
            }
        };
    }

    public async Task<Storages.EditStorageRpcResponse> EditStorage(Storages.EditStorageEvent request, CancellationToken cancellationToken)
    {
        var information = request.StorageInformation;
        var storage = request.Storage;
        storage.Source = information.Source ?? storage.Source;
        var test = await Test(information.Name, storage.Source, request.AccountMessage.Credentials, cancellationToken).ConfigureAwait(false);
        if (test.Result != RpcResponse.ResultType.Success)
        {
            return new Storages.EditStorageRpcResponse { Result = test.Result, ResponseKey = test.ResponseKey, ResponseMessage = test.ResponseMessage };
        }

        storage.Name = information.Name;
        storage.StorageFunctionality = information.StorageFunctionality;
        storage.StorageStatus = information.StorageStatus;
        storage.WorkflowId = information.WorkflowId;
        return new Storages.EditStorageRpcResponse { Result = RpcResponse.ResultType.Success, UpdatedStorage = storage };
    }

    public async Task<Storages.TestingStorageConnectionRpcResponse> TestStorageConnection(Storages.TestingStorageConnectionEvent request, CancellationToken cancellationToken)
    {
        var test = await Test(request.StorageMessage.Name, request.StorageMessage.Source, request.AccountMessage.Credentials, cancellationToken).ConfigureAwait(false);
        return new Storages.TestingStorageConnectionRpcResponse
        {
            Result = test.Result, ResponseKey = test.ResponseKey, ResponseMessage = test.ResponseMessage,
            StorageMessage = test.Result == RpcResponse.ResultType.Success ? request.StorageMessage : null
        };
    }

    public Task<Storages.VerifyStorageUniquenessRpcResponse> VerifyStorageUniqueness(Storages.VerifyStorageUniquenessEvent request, CancellationToken cancellationToken) =>
        Task.FromResult(new Storages.VerifyStorageUniquenessRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            IsUnique = !request.SameVendorTypeStorages.Any(s => s.Id != request.Storage.Id && SameLocation(request.Storage, s))
        });

    private async Task<RpcResponse> Test(string name, string source, string credentials, CancellationToken cancellationToken)
    {
        var storage = Read(name, source, credentials);
        if (storage is null)
        {
            return new RpcResponse { Result = RpcResponse.ResultType.Error, ResponseKey = "REST_API_MSG_TEST_STORAGE_FAILED", ResponseMessage = "Storage information cannot be read" };
        }

        var validation = await testStorageConnectionService.TestConnection(storage, cancellationToken).ConfigureAwait(false);
        return new RpcResponse
        {
            Result = validation.Result == StorageValidationRpcResponse.ResultType.Success ? RpcResponse.ResultType.Success : RpcResponse.ResultType.Error,
            ResponseKey = validation.ResponseKey, ResponseMessage = validation.ResponseMessage
        };
    }

    private EventBusOptions Options(string prefix) =>
        Storages.StoragesEvents.GetDirectEventBusOptions($"{prefix}{protocolType}_queue", Exchange, $"{prefix}{protocolType}");
}
