/*
 * Serves database RPC requests that arrive on the event bus, for object identities and for object
 * (file) information, and answers each with a success or error response. OnStarted subscribes two
 * handlers. Each handler opens a fresh DI scope per message and sets the event's tenant on the
 * scope's tenant provider before any scoped service is used. It then branches on the event type to
 * a private method that deserializes the JSON payload and calls the object identity helper or the
 * write-through file cache. A null payload, a missing record or a false result becomes an Error
 * response, and so does any exception thrown inside the handler's try, which is logged rather than
 * passed back to the bus.
 */
using System.ComponentModel;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// Registered as IDatabaseOperationsService. It holds no per-message state, so all tenant and
/// provider state lives in the scope each handler creates.
/// </summary>
internal sealed class DatabaseOperationsService(
    IEventBusService eventBus,
    IServiceScopeFactory serviceScopeFactory)
    : IDatabaseOperationsService
{
    /// <summary>
    /// Null checks run at construction, so a missing dependency fails when the service is resolved
    /// rather than on the first event.
    /// </summary>
    private readonly IEventBusService _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
    private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory ?? throw new ArgumentNullException(nameof(serviceScopeFactory));
    
    /// <summary>
    /// Awaits the subscriptions one after the other, so if the identity subscription throws, the
    /// object information handler is never subscribed.
    /// </summary>
    public async Task OnStarted(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        await _eventBus.SubscribeToObjectIdentityDbRpcEvent(UpdateObjectIdentityDbRpcEventHandler, cancellationToken);
        await _eventBus.SubscribeToObjectInformationDbRpcEvent(UpdateObjectInformationRpcEventHandler, cancellationToken);
    }

    /// <summary>
    /// Supports one event type, UpdateObjectInformationDbRequestRpc. Any other type throws inside
    /// the try, is logged and is answered with Error.
    /// </summary>
    private async Task<ObjectInformationDbRpcResponse> UpdateObjectInformationRpcEventHandler(ObjectInformationDbRpcEvent objectInformationDbRpcEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Disposed when the method returns, so the scoped tenant provider and cached provider are
        // never shared between two messages.
        using var scope = _serviceScopeFactory.CreateScope();

        var fileCachedProvider = scope.ServiceProvider.GetRequiredService<IWriteThroughCachedProvider<FileDto>>();
        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        // Must run before any provider call so the lookup and write below use this event's tenant.
        // It sits outside the try, so an exception here is not turned into an Error response.
        tenantProvider.SetTenantId(objectInformationDbRpcEvent.TenantId);

        try
        {
            if (objectInformationDbRpcEvent.ObjectInformationDbEventType == ObjectInformationDbEventType.UpdateObjectInformationDbRequestRpc)
            {
                var updateObjectInformationMessage =
                    JsonParser<ObjectMessage>.Deserialize(objectInformationDbRpcEvent.ObjectInformationDbRpc);

                // An unparsable or null payload gives Error without a log entry, unlike the
                // exception path below.
                if (updateObjectInformationMessage == null)
                {
                    return new ObjectInformationDbRpcResponse
                    {
                        Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error
                    };
                }

                // Reads the current record through the write-through cache. An unknown Id gives
                // Error, and nothing is written.
                var currentObject = await fileCachedProvider.GetById(updateObjectInformationMessage.Id, cancellationToken);
                if (currentObject == null)
                {
                    return new ObjectInformationDbRpcResponse
                    {
                        Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error
                    };
                }
                
                await UpdateObjectFile(fileCachedProvider, currentObject, updateObjectInformationMessage, cancellationToken);
            }

            else
            {
                // Caught by the catch below, which logs it and returns Error.
                throw new ArgumentException("No such file information event type: ObjectInformationDbEventType");
            }
           
            return new ObjectInformationDbRpcResponse
            {
                Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Success
            };
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred when processing ObjectInformationDbRpcEvent");
            return new ObjectInformationDbRpcResponse
            {
                Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error
            };
        }
    }

    /// <summary>
    /// Copies seven fields from the message onto the fetched DTO: storage metadata, size, last
    /// modified, name, hash, path and display path. It then passes a delegate that copies the same
    /// seven fields onto the cached entry for the same Id. Id and all other fields are left as they
    /// were.
    /// </summary>
    private static async Task UpdateObjectFile(IWriteThroughCachedProvider<FileDto> fileCachedProvider, FileDto currentObject, ObjectMessage objectMessage, CancellationToken cancellationToken)
    {
        currentObject.ObjectStorageMetadata = objectMessage.ObjectStorageMetadata;
        currentObject.Size = objectMessage.Size;
        currentObject.LastModified = objectMessage.LastModified;
        currentObject.Name = objectMessage.Name;
        currentObject.Hash = objectMessage.Hash;
        currentObject.Path = objectMessage.Path;
        currentObject.PathForDisplay = objectMessage.PathForDisplay;

        // The delegate reads from currentObject, so the assignments above must come first;
        // otherwise the cache would receive the old values.
        await fileCachedProvider.WriteToCacheAndFlushAsync(currentObject.Id, cachedFile =>
        {
            cachedFile.ObjectStorageMetadata = currentObject.ObjectStorageMetadata;
            cachedFile.Hash = currentObject.Hash;
            cachedFile.Size = currentObject.Size;
            cachedFile.LastModified = currentObject.LastModified;
            cachedFile.Name = currentObject.Name;
            cachedFile.Path = currentObject.Path;
            cachedFile.PathForDisplay = currentObject.PathForDisplay;
        }, 
            cancellationToken);
    }

    /// <summary>
    /// Resolves all three scoped services for every event, even though only the
    /// UpdateObjectIdentityAndActions branch uses the file cache. Every branch is awaited inside
    /// the try, so exceptions from the helper or the deserializer come back as Error.
    /// </summary>
    private async Task<ObjectIdentityDbEventRpcResponse> UpdateObjectIdentityDbRpcEventHandler(
        ObjectIdentityDbRpcEvent objectIdentityDbEvent, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        using var scope = _serviceScopeFactory.CreateScope();
        var objectIdentityHelper = scope.ServiceProvider.GetRequiredService<IObjectIdentityHelper>();
        var fileCachedProvider = scope.ServiceProvider.GetRequiredService<IWriteThroughCachedProvider<FileDto>>();
        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        tenantProvider.SetTenantId(objectIdentityDbEvent.TenantId);
        
        try
        {
            // Each event type maps to one method that deserializes its own request type from
            // ObjectIdentityDbRpc. An undefined enum value throws InvalidEnumArgumentException,
            // which the catch turns into Error.
            var objectIdentityEventRpcResponse = objectIdentityDbEvent.ObjectIdentityDbEventType switch
            {
                ObjectIdentityDbEventType.GetObjectIdentityDbRequestRpc =>
                    await GetObjectIdentityDbRequest(objectIdentityHelper, objectIdentityDbEvent, cancellationToken),
                
                ObjectIdentityDbEventType.CreateObjectIdentityDbRequestRpc =>
                    await CreateAndLinkObjectIdentityDbRequest(objectIdentityHelper, objectIdentityDbEvent, cancellationToken),
                
                ObjectIdentityDbEventType.AddRemediationActionToObjectIdentityDbRequestRpc =>
                    await AddRemediationActionToObjectIdentity(objectIdentityHelper, objectIdentityDbEvent, cancellationToken),
                
                ObjectIdentityDbEventType.DeleteObjectIdentityDbRequestRpc =>
                    await DeleteObjectIdentityDbRequest(objectIdentityHelper, objectIdentityDbEvent, cancellationToken),
                
                ObjectIdentityDbEventType.UpdateObjectIdentityDbRequestRpc =>
                    await UpdateObjectIdentityDbRequest(objectIdentityHelper, objectIdentityDbEvent, cancellationToken),
                
                ObjectIdentityDbEventType.UpdateObjectIdentityAndActionsRequestRpc =>
                    await CreateAndLinkObjectIdentityWithOldActionsDbRequest(objectIdentityHelper, fileCachedProvider, objectIdentityDbEvent, cancellationToken),
                
                _ => throw new InvalidEnumArgumentException(nameof(objectIdentityDbEvent.ObjectIdentityDbEventType),  
                    (int)objectIdentityDbEvent.ObjectIdentityDbEventType, typeof(ObjectIdentityDbEventType))
            };
            return objectIdentityEventRpcResponse;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred when processing ObjectIdentityDbRpcEvent");
            return new ObjectIdentityDbEventRpcResponse
            {
                Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error
            };
        }
    }

    /// <summary>
    /// Looks up an identity by the query data. When one is found, it returns its Id, hash and
    /// stored type, cast to ObjectIdentityType. A null request or no match gives Error.
    /// </summary>
    private static async Task<ObjectIdentityDbEventRpcResponse> GetObjectIdentityDbRequest(
        IObjectIdentityHelper objectIdentityHelper, ObjectIdentityDbRpcEvent objectIdentityDbEvent,
        CancellationToken cancellationToken = default)
    {
        var getObjectIdentityDbRequest = JsonParser<GetObjectIdentityDbRequest>
            .Deserialize(objectIdentityDbEvent.ObjectIdentityDbRpc);

        if (getObjectIdentityDbRequest == null)
        {
            return new ObjectIdentityDbEventRpcResponse
            {
                Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error
            };
        }

        var objectIdentity =
            await objectIdentityHelper.Get(getObjectIdentityDbRequest.ObjectIdentityQueryData, cancellationToken);

        if (objectIdentity == null)
        {
            return new ObjectIdentityDbEventRpcResponse
            {
                Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error
            };
        }

        return new ObjectIdentityDbEventRpcResponse
        {
            Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Success,
            ObjectIdentityId = objectIdentity.Id,
            ObjectIdentityHash = objectIdentity.ObjectIdentityHash,
            Type = (ObjectIdentityType)objectIdentity.Type
        };
    }

    /// <summary>
    /// Creates a new identity linked to ObjectIdentityId and ObjectIdentityHash. If the request
    /// carries a temporary identity, that identity is deleted first, and a failed delete stops the
    /// method before anything is created.
    /// </summary>
    private static async Task<ObjectIdentityDbEventRpcResponse> CreateAndLinkObjectIdentityDbRequest(
        IObjectIdentityHelper objectIdentityHelper, ObjectIdentityDbRpcEvent objectIdentityDbEvent,
        CancellationToken cancellationToken = default)
    {
        var createAndLinkObjectIdentityDbRequest = JsonParser<CreateAndLinkObjectIdentityDbRequest>
            .Deserialize(objectIdentityDbEvent.ObjectIdentityDbRpc);

        if (createAndLinkObjectIdentityDbRequest == null)
        {
            Log.Error("CreateAndLinkObjectIdentityDbRequest is null");
            return new ObjectIdentityDbEventRpcResponse
            {
                Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error
            };
        }

        if (createAndLinkObjectIdentityDbRequest.TempObjectIdentity != null)
        {
            // Builds a delete event rather than calling the helper directly, so the temporary Id
            // goes through the same serialize, deserialize and null checks as a bus-sent delete.
            // It keeps the incoming message priority.
            var objectIdentityDbRpcEvent = new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.DeleteObjectIdentityDbRequestRpc,
                JsonParser<DeleteObjectIdentityDbRequest>.Serialize(new DeleteObjectIdentityDbRequest { ObjectIdentityId = createAndLinkObjectIdentityDbRequest.TempObjectIdentity.ObjectIdentityId })
                ,objectIdentityDbEvent.MessagePriority)
            {
                // DeleteObjectIdentityDbRequest reads only the payload. The tenant in force is the
                // one this scope's tenant provider already holds.
                TenantId = objectIdentityDbEvent.TenantId
            };

            var deleteObjectIdentityDbRequestResult =
                await DeleteObjectIdentityDbRequest(objectIdentityHelper, objectIdentityDbRpcEvent, cancellationToken);

            // Only an explicit Error aborts. On success, creation goes ahead in the same scope.
            if (deleteObjectIdentityDbRequestResult.Result == jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error)
            {
                return new ObjectIdentityDbEventRpcResponse
                {
                    Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error
                };
            }
        }

        // A null result gives Error. The temporary identity has already been deleted at that
        // point, so a retry arrives without one to remove.
        var linkedObjectIdentity = await objectIdentityHelper.CreateLinkedObjectIdentity(
            createAndLinkObjectIdentityDbRequest.ObjectIdentityId,
            createAndLinkObjectIdentityDbRequest.ObjectIdentityHash,
            createAndLinkObjectIdentityDbRequest.CreateAndLinkObjectIdentityData,
            cancellationToken);

        if (linkedObjectIdentity == null)
        {
            return new ObjectIdentityDbEventRpcResponse
            {
                Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error
            };
        }
        
        return new ObjectIdentityDbEventRpcResponse
        {
            Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Success,
            ObjectIdentityId = linkedObjectIdentity.Id,
            ObjectIdentityHash = linkedObjectIdentity.ObjectIdentityHash,
            Type = (ObjectIdentityType)linkedObjectIdentity.Type
        };
    }
    
    /// <summary>
    /// Applies the request's remediation details to the identity named by Id and hash.
    /// UpdateActions reports by a bool, and false gives Error.
    /// </summary>
    private static async Task<ObjectIdentityDbEventRpcResponse> AddRemediationActionToObjectIdentity(
        IObjectIdentityHelper objectIdentityHelper, ObjectIdentityDbRpcEvent objectIdentityDbEvent,
        CancellationToken cancellationToken = default)
    {
        var updateObjectIdentityActionsDbRequest = JsonParser<UpdateObjectIdentityActionsDbRequest>
            .Deserialize(objectIdentityDbEvent.ObjectIdentityDbRpc);

        if (updateObjectIdentityActionsDbRequest == null)
        {
            return new ObjectIdentityDbEventRpcResponse
            {
                Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error
            };
        }

        var updatedActions = await objectIdentityHelper.UpdateActions(updateObjectIdentityActionsDbRequest.ObjectIdentityId,
            updateObjectIdentityActionsDbRequest.ObjectIdentityHash,
            updateObjectIdentityActionsDbRequest.RemediationDetails,
            cancellationToken);

        if (updatedActions == false)
        {
            return new ObjectIdentityDbEventRpcResponse()
            {
                Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error
            };
        }

        // Echoes the Id and hash from the request, not values read back from the database, and
        // leaves Type at its default.
        return new ObjectIdentityDbEventRpcResponse
        {
            Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Success,
            ObjectIdentityId = updateObjectIdentityActionsDbRequest.ObjectIdentityId,
            ObjectIdentityHash = updateObjectIdentityActionsDbRequest.ObjectIdentityHash
        };
    }

    /// <summary>
    /// Creates a new identity linked to the old one, copies the old identity's actions onto it,
    /// then updates the file and scan results. The file the helper returns is written to the cache.
    /// Only creation failures are caught here, and exceptions from AddOldActions or
    /// UpdateFileAndResults reach the handler's catch.
    /// </summary>
    private static async Task<ObjectIdentityDbEventRpcResponse> CreateAndLinkObjectIdentityWithOldActionsDbRequest(
        IObjectIdentityHelper objectIdentityHelper, IWriteThroughCachedProvider<FileDto> fileCachedProvider,
        ObjectIdentityDbRpcEvent objectIdentityDbEvent,
        CancellationToken cancellationToken = default)
    {
        var updateObjectIdentityAndActionsDbRequest = JsonParser<UpdateObjectIdentityAndActionsDbRequest>
            .Deserialize(objectIdentityDbEvent.ObjectIdentityDbRpc);

        if (updateObjectIdentityAndActionsDbRequest == null)
        {
            return new ObjectIdentityDbEventRpcResponse
            {
                Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error
            };
        }

        // Builds a fresh data object field by field from the request. If
        // CreateAndLinkObjectIdentityData is null, this throws, and the handler answers Error.
        var createLinkedObjectIdentityData = new CreateAndLinkObjectIdentityData(
            updateObjectIdentityAndActionsDbRequest.CreateAndLinkObjectIdentityData.StorageObjectHash,
            updateObjectIdentityAndActionsDbRequest.CreateAndLinkObjectIdentityData.Path,
            updateObjectIdentityAndActionsDbRequest.CreateAndLinkObjectIdentityData.StorageId,
            updateObjectIdentityAndActionsDbRequest.CreateAndLinkObjectIdentityData.ProcessingType,
            updateObjectIdentityAndActionsDbRequest.CreateAndLinkObjectIdentityData.ObjectIdentityType,
            updateObjectIdentityAndActionsDbRequest.CreateAndLinkObjectIdentityData.RemediationType,
            updateObjectIdentityAndActionsDbRequest.CreateAndLinkObjectIdentityData.LastModifiedDate);

        // Starts as null so that a caught exception below falls through to the null check and
        // returns Error.
        ObjectIdentityDto? linkedObjectIdentity = null;
        try
        {
            linkedObjectIdentity = await objectIdentityHelper.CreateLinkedObjectIdentity(
                updateObjectIdentityAndActionsDbRequest.ObjectIdentityId,
                updateObjectIdentityAndActionsDbRequest.ObjectIdentityHash,
                createLinkedObjectIdentityData, cancellationToken);
        }
        catch (Exception ex)
        {
            // The exception is logged and swallowed, so the caller gets Error without the
            // exception reaching the handler.
            Log.Error(ex, "An error occurred");
        }

        if (linkedObjectIdentity == null)
        {
            return new ObjectIdentityDbEventRpcResponse
            {
                Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error
            };
        }

        // The new Id and hash come from the created identity, and the old Id comes from the
        // request. The result is not checked, so the method continues even if no actions were
        // copied.
        await objectIdentityHelper.AddOldActions(linkedObjectIdentity.Id,
            updateObjectIdentityAndActionsDbRequest.ObjectIdentityId, linkedObjectIdentity.ObjectIdentityHash,
            MapToCoreRemediationDetails(updateObjectIdentityAndActionsDbRequest.RemediationDetails), cancellationToken);

        // Arguments in order: new Id and hash, old Id, and the path and storage hash as stored on
        // the new identity, plus the request's scan Id.
        var file = await objectIdentityHelper.UpdateFileAndResults(
            linkedObjectIdentity.Id,
            linkedObjectIdentity.ObjectIdentityHash,
            updateObjectIdentityAndActionsDbRequest.ObjectIdentityId,
            linkedObjectIdentity.Path,
            linkedObjectIdentity.StorageObjectHash,
            updateObjectIdentityAndActionsDbRequest.ScanId,
            cancellationToken);

        // A null file skips the cache write, but the response is still Success.
        if (file is not null)
        {
            // Stores the whole returned DTO under its Id. UpdateObjectFile instead patches fields
            // through WriteToCacheAndFlushAsync.
            await fileCachedProvider.WriteToCache(file.Id, file, cancellationToken);
        }

        // Carries only the new identity's Id, with no hash or type, unlike the plain create path.
        return new ObjectIdentityDbEventRpcResponse
        {
            Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Success,
            ObjectIdentityId = linkedObjectIdentity.Id
        };
    }

    /// <summary>
    /// Replaces the stored identity data for the given Id with the request's ObjectIdentity. A
    /// false result gives Error, and success echoes the request's Id.
    /// </summary>
    private static async Task<ObjectIdentityDbEventRpcResponse> UpdateObjectIdentityDbRequest(
        IObjectIdentityHelper objectIdentityHelper, ObjectIdentityDbRpcEvent objectIdentityDbEvent,
        CancellationToken cancellationToken = default)
    {
        var updateObjectIdentityDbRequest = JsonParser<UpdateObjectIdentityDbRequest>
            .Deserialize(objectIdentityDbEvent.ObjectIdentityDbRpc);

        if (updateObjectIdentityDbRequest == null)
        {
            return new ObjectIdentityDbEventRpcResponse
            {
                Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error
            };
        }
        
        var updateResult = await objectIdentityHelper.Update(updateObjectIdentityDbRequest.ObjectIdentityId,
            updateObjectIdentityDbRequest.ObjectIdentity, cancellationToken);

        if (updateResult == false)
        {
            return new ObjectIdentityDbEventRpcResponse
            {
                Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error
            };
        }

        return new ObjectIdentityDbEventRpcResponse
        {
            Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Success,
            ObjectIdentityId = updateObjectIdentityDbRequest.ObjectIdentityId,
        };
    }
    
    /// <summary>
    /// Also called internally by CreateAndLinkObjectIdentityDbRequest with a synthesized event. On
    /// success, it marks the response Type as Deleted so the caller can tell a removal from a
    /// lookup.
    /// </summary>
    private static async Task<ObjectIdentityDbEventRpcResponse> DeleteObjectIdentityDbRequest(
        IObjectIdentityHelper objectIdentityHelper, ObjectIdentityDbRpcEvent objectIdentityDbEvent,
        CancellationToken cancellationToken = default)
    {
        var deleteObjectIdentityDbRequest = JsonParser<DeleteObjectIdentityDbRequest>
            .Deserialize(objectIdentityDbEvent.ObjectIdentityDbRpc);

        if (deleteObjectIdentityDbRequest == null)
        {
            return new ObjectIdentityDbEventRpcResponse
            {
                Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error
            };
        }

        var updateResult = await objectIdentityHelper.Delete(deleteObjectIdentityDbRequest.ObjectIdentityId, cancellationToken);

        if (updateResult == false)
        {
            return new ObjectIdentityDbEventRpcResponse
            {
                Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Error
            };
        }

        return new ObjectIdentityDbEventRpcResponse
        {
            Result = jalridex.mdss.eventbus.common.RpcResponse.ResultType.Success,
            ObjectIdentityId = deleteObjectIdentityDbRequest.ObjectIdentityId,
            Type = ObjectIdentityType.Deleted
        };
    }

    /// <summary>
    /// Builds a new RemediationDetails from only the Date, Path and Remediation of the input. Any
    /// other members the input has are not carried over. The input must not be null, or the
    /// dereference throws and the handler answers Error.
    /// </summary>
    private static RemediationDetails MapToCoreRemediationDetails(RemediationDetails remediationDetails)
    {
        var coreRemediationDetails = new RemediationDetails(remediationDetails.Date, remediationDetails.Path, remediationDetails.Remediation);

        return coreRemediationDetails;
    }
}
