/*
 * Maps account event names to fixed message-bus bindings on the accounts exchange. Each Options
 * entry is built once in the static initializer and pairs a queue name, the exchange, the exchange
 * kind "direct" and a routing key. GetOptions looks an entry up by event name, so publishers and
 * consumers that use the same key get the same binding.
 */
using jalridex.mdss.eventbus.common;
using System.Collections.Generic;

namespace jalridex.mdss.storages;

public static class AccountsEvents
{
    private const string AccountsExchange = "accounts";

    public const string AddAccountEvent = "AddAccountEvent";
    public const string UpdateAccountEvent = "UpdateAccountEvent";
    public const string DeleteAccountEvent = "DeleteAccountEvent";
    public const string ImportAccountEvent = "ImportAccountEvent";
    public const string AccountDbQueryEvent = "AccountDbQueryEvent";

    public const string EnumerateAccountAvailableStorageUnitsRequestEvent = "EnumerateAccountAvailableStorageUnitsRequestEvent";
    public const string StartAccountAutodiscoveryEvent = "StartAccountAutodiscoveryEvent";

    /// <summary>
    /// These prefixes, Queue and StoragesToStorageSdkExchange are plain strings and not Options
    /// keys, so passing them to GetOptions throws KeyNotFoundException.
    /// </summary>
    public const string EnumerateAccountAvailableStorageUnitsPrefix = "enumerate_account_available_storage_units_";
    public const string ProcessAccountStorageUnitsEventPrefix = "process_account_storage_units_";

    public const string Queue = "_queue";
    public const string StoragesToStorageSdkExchange = "storages_specific_storage";

    /// <summary>
    /// Every value uses the private AccountsExchange, and the keys are the public event-name
    /// constants, so a new event needs both a constant and an entry here.
    /// </summary>
    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        [AddAccountEvent] = GetDirectEventBusOptions("add_account_queue",
            AccountsExchange, "add_account"),
        [UpdateAccountEvent] = GetDirectEventBusOptions("update_account_queue",
            AccountsExchange, "update_account"),
        [DeleteAccountEvent] = GetDirectEventBusOptions("delete_account_queue",
            AccountsExchange, "delete_account"),
        [ImportAccountEvent] = GetDirectEventBusOptions("import_account_queue",
            AccountsExchange, "import_account"),
        [AccountDbQueryEvent] = GetDirectEventBusOptions("account_db_query_queue",
            AccountsExchange, "account_db_query"),
        [EnumerateAccountAvailableStorageUnitsRequestEvent] = GetDirectEventBusOptions(
            "enumerate_account_available_storage_units_request_queue", AccountsExchange,
            "enumerate_account_available_storage_units_request"),
        [StartAccountAutodiscoveryEvent] = GetDirectEventBusOptions("start_account_autodiscovery_queue",
            AccountsExchange, "start_account_autodiscovery")
    };

    /// <summary>
    /// Indexer lookup with no fallback: an unknown key throws KeyNotFoundException and a null key
    /// throws ArgumentNullException.
    /// </summary>
    public static EventBusOptions GetOptions(string key)
    {
        return Options[key];
    }

    /// <summary>
    /// Builds a direct exchange binding with default queue options; public, unlike the same helper
    /// in the other event classes. Callers name the arguments routingKey (the queue name),
    /// exchangeTypeName (the exchange) and eventName (the routing key).
    /// </summary>
    public static EventBusOptions GetDirectEventBusOptions(string routingKey, string exchangeTypeName, string eventName)
    {
        // A new QueueOptions is made on each call, so no two bindings share one instance.
        return new EventBusOptions(routingKey, exchangeTypeName, "direct", eventName, new QueueOptions(), null);
    }
}
