/*
 * Tests a storage's connection by serializing the whole storage to JSON and sending it as an RPC
 * over the event bus. The reply's result, localization key and message are then copied into a
 * StorageValidationResult. The storage and the bus are fixed at construction, so each instance
 * tests one storage and holds no other state between calls.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdss.caching;
using jalridex.mdss.discovery;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.api.gateway;

/// <summary>
///     Basic storage validator
/// </summary>
internal sealed class StorageValidator : IStorageValidator
{
    #region Data members

    private readonly Storage _storage;
    private readonly IEventBusService _eventBusService;

    #endregion

    /// <summary>
    ///     Constructs a new storage validator
    /// </summary>
    public StorageValidator(Storage storage, IEventBusService eventBusService)
    {
        // Null arguments fail here, so TestIfStorageIsValid can use both fields without null
        // checks.
        _storage =  storage ?? throw new ArgumentNullException(nameof(storage));
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
    }

    /// <inheritdoc />
    public async Task<StorageValidationResult> TestIfStorageIsValid(CancellationToken cancellationToken = default)
    {
        // A token that is already cancelled stops the call before any serialization or bus
        // traffic.
        cancellationToken.ThrowIfCancellationRequested();

        var serializedConnectionInformation = JsonParser<Storage>.Serialize(_storage);
        // A null serialization result is reported as a failed test with the localized failure key
        // and message, without contacting the bus.
        if (serializedConnectionInformation == null)
            return new StorageValidationResult
            {
                Result = StorageValidationResult.ResultType.FailedToTestStorage,
                ResponseKey = UiLocalizationKey.TestStorage.Failed,
                ResponseMessage = UiLocalizationMessage.TestStorage.Failed
            };

        // The RPC event carries the serialized storage together with its protocol type, and the
        // reply is awaited with the same token, so cancellation also reaches the bus call.
        var result = await _eventBusService
            .PublishRpc<StorageValidationRpcResponse>(new TestStorageConnectionRpcEvent(serializedConnectionInformation,
                    new TestStorageConnectionInformation(_storage.StorageType.ProtocolType)), cancellationToken)
            .ConfigureAwait(false);

        return new StorageValidationResult
        {
            Result = result.Result,
            ResponseKey = result.ResponseKey,
            ResponseMessage = result.ResponseMessage
        };
    }
}
