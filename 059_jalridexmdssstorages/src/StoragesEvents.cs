/*
 * Names the storage events and resolves each one to the event bus options that bind it to a queue,
 * exchange and routing key. Most names resolve through the static Options dictionary. Its entries
 * are direct bindings on the "storages" exchange with default QueueOptions, except
 * GetTelemetryConfig, which targets "job_dispatcher" with explicit queue options. The
 * reconfigure-telemetry fanout binding is built on demand instead. The remaining constants are
 * routing-key prefixes, a queue suffix and exchange names, with no options entry.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages;

public static class StoragesEvents
{
    public const string AddStorageEvent = nameof(AddStorageEvent);
    public const string UpdateStorageEvent = nameof(UpdateStorageEvent);
    public const string DeleteStorageEvent = nameof(DeleteStorageEvent);
    public const string ImportStorageEvent = nameof(ImportStorageEvent);
    public const string EnumerateStorageContentRequestEvent = nameof(EnumerateStorageContentRequestEvent);
    public const string EnumerateAccountSourcesRequestEvent = nameof(EnumerateAccountSourcesRequestEvent);
    public const string StorageDbQueryEvent = nameof(StorageDbQueryEvent);
    /// <summary>
    /// nameof takes the name inside its parentheses, so the value is
    /// "ValidateStorageFinishedEvent", not the constant's own name; AddStorageRequest and
    /// UpdateStorageRequest below likewise end in "Event".
    /// </summary>
    public const string ValidateStorageFinished = nameof(ValidateStorageFinishedEvent);
    public const string AddStorageRequest = nameof(AddStorageRequestEvent);
    public const string UpdateStorageRequest = nameof(UpdateStorageRequestEvent);
    public const string TestStorageFinishedEvent = nameof(TestStorageFinishedEvent);
    /// <summary>
    /// This is a literal rather than nameof, and it has no entry in Options, so GetOptions cannot
    /// be used with it.
    /// </summary>
    public const string TestStorages = "TestStoragesEvent";
    public const string ValidateStoragePartitionEvent = nameof(ValidateStoragePartitionEvent);
    public const string StartAutodiscoveryJobOnDemandEvent = nameof(StartAutodiscoveryJobOnDemandEvent);
    public const string StorageUpdatedEvent = nameof(StorageUpdatedEvent);
    public const string AccountUpdatedEvent = nameof(AccountUpdatedEvent);
    public const string ReEncryptAccountsEvent = nameof(ReEncryptAccountsEvent);
    public const string PromoteAccountsEvent = nameof(PromoteAccountsEvent);
    public const string RollbackAccountsEvent = nameof(RollbackAccountsEvent);
    /// <summary>
    /// These are prefixes ending in an underscore, not complete routing keys; nothing in this class
    /// appends to them or gives them Options entries.
    /// </summary>
    public const string CreateStorageEventRoutingKeyPrefix = "create_storage_";
    public const string EditStorageEventRoutingKeyPrefix = "edit_storage_";
    public const string VerifyStorageUniquenessEventRoutingKeyPrefix = "verify_storage_uniqueness_";
    public const string EnumerateStorageContentPrefix = "enumerate_storage_content_";
    public const string EnumerateAccountSourcesPrefix = "enumerate_account_sources_";
    public const string ValidateStoragePrefix = "validate_storage_";
    public const string TestingStorageConnectionPrefix = "test_connection_storage_";
    /// <summary>
    /// An interpolated string with no holes is a constant, so it can initialize a const; its value
    /// is the plain text.
    /// </summary>
    public const string ValidateCredentialsRequestPrefix = $"validate_credentials_request_";
    public const string ValidateStoragePartitionEventRoutingKeyPrefix = $"validate_storage_partition_";
    public const string TestStoragesPrefix = "test_storages_";
    public const string Queue = "_queue";
    public const string StoragesToStorageSdkExchange = "storages_specific_storage";
    private const string StoragesExchange = "storages";

    /// <summary>
    /// The value ends in "Event" though the member name doesn't; its Options entry, unlike the
    /// rest, points at the job_dispatcher exchange.
    /// </summary>
    public const string GetTelemetryConfig = "GetTelemetryConfigEvent";

    /// <summary>
    /// This is a plain indexer lookup, so a name absent from Options throws KeyNotFoundException
    /// rather than returning null.
    /// </summary>
    public static EventBusOptions GetOptions(string key) => Options[key];

    /// <summary>
    /// Builds a direct-exchange binding on durable queues and exchange, as the other services declare them.
    /// Callers name the arguments routingKey (the queue name), exchangeTypeName (the exchange) and
    /// eventName (the routing key).
    /// </summary>
    public static EventBusOptions GetDirectEventBusOptions(string routingKey, string exchangeTypeName, string eventName) =>
        new(routingKey, exchangeTypeName, "direct",
            eventName, new QueueOptions());

    /// <summary>
    /// Built fresh on each call from the caller's base queue name rather than looked up, and bound
    /// to the fanout exchange "reconfigure_telemetry_exchange".
    /// </summary>
    public static EventBusOptions GetReconfigureTelemetryFanoutEventOptions(string baseQueueName)
        => EventBusOptions.ForFanoutSubscriber(baseQueueName, "reconfigure_telemetry_exchange",
            new FanoutSubscriberQueueOptions(false, null));

    /// <summary>
    /// Keyed by the constants' string values, so GetOptions(ValidateStorageFinished) looks up
    /// "ValidateStorageFinishedEvent". The collection initializer calls Add, so a duplicate key
    /// would throw while the class initializes and surface as a TypeInitializationException on
    /// first use.
    /// </summary>
    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        { AddStorageEvent, GetDirectEventBusOptions("add_storage_queue", "storages", "add_storage") },
        { UpdateStorageEvent, GetDirectEventBusOptions("update_storage_queue", "storages", "update_storage") },
        { DeleteStorageEvent, GetDirectEventBusOptions("delete_storage_queue", "storages", "delete_storage") },
        { ImportStorageEvent, GetDirectEventBusOptions("import_storage_queue", "storages", "import_storage") },
        { EnumerateStorageContentRequestEvent, GetDirectEventBusOptions("enumerate_storage_content_request_queue", "storages", "enumerate_storage_content_request") },
        { EnumerateAccountSourcesRequestEvent, GetDirectEventBusOptions("enumerate_account_sources_request_queue", "storages", "enumerate_account_sources_request") },
        { StorageDbQueryEvent, GetDirectEventBusOptions("storage_db_query_queue", "storages", "storage_db_query") },
        { AddStorageRequest, GetDirectEventBusOptions("add_storage_request_queue", "storages", "add_storage_request") },
        { UpdateStorageRequest, GetDirectEventBusOptions("update_storage_request_queue", "storages", "update_storage_request") },
        { ValidateStorageFinished, GetDirectEventBusOptions("validate_storage_finished_queue", "storages", "validate_storage_finished") },
        { TestStorageFinishedEvent, GetDirectEventBusOptions("test_storage_finished_queue", "storages", "test_storage_finished") },
        { ReEncryptAccountsEvent, GetDirectEventBusOptions("re_encrypt_accounts_queue", "storages", "re_encrypt_accounts") },
        { PromoteAccountsEvent, GetDirectEventBusOptions("promote_accounts_queue", "storages", "promote_accounts") },
        { RollbackAccountsEvent, GetDirectEventBusOptions("rollback_accounts_queue", "storages", "rollback_accounts") },
        { ValidateStoragePartitionEvent, GetDirectEventBusOptions("validate_storage_partition_queue", "storages", "validate_storage_partition") },
        { StartAutodiscoveryJobOnDemandEvent, GetDirectEventBusOptions("start_autodiscovery_job_on_demand", "storages", "start_autodiscovery_job_on_demand") },
        { StorageUpdatedEvent, GetDirectEventBusOptions("storage_updated_queue", "storages", "storage_updated") },
        { AccountUpdatedEvent, GetDirectEventBusOptions("account_updated_queue", "storages", "account_updated") },
        { GetTelemetryConfig, new("get_telemetry_config_queue", "job_dispatcher", "direct", "get_telemetry_config", new QueueOptions(false, false, false, false, null)) }, // non-durable, as 012 declares it
    };
}
