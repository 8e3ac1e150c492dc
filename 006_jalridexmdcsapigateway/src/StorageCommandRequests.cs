/*
 * Request and response types for adding, updating, deleting and creating storages, with one
 * subclass per vendor. The public Add, Update and Delete requests carry what the API receives. The
 * internal requests implement MediatR's IRequest, which ties each request to its response type for
 * a mediator; they cover the create, amend, validate and persist steps. Public queries check for
 * an empty core pool, storage identity and the user limit.
 */
using MediatR;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// A member-less base that groups the vendor add requests. Unlike the Create requests, it does
    /// not implement IRequest.
    /// </summary>
    public abstract class AddStorageCommandRequest
    {
    }

    public sealed class AddAwsStorageCommandRequest : AddStorageCommandRequest
    {
        public AwsStorageParameters StorageParameters { get; init; }
    }

    public sealed class AddAzureBlobStorageCommandRequest : AddStorageCommandRequest
    {
        public AzureBlobStorageParameters StorageParameters { get; init; }
    }

    public sealed class AddBoxStorageCommandRequest : AddStorageCommandRequest
    {
        public BoxStorageParameters StorageParameters { get; init; }
    }

    public sealed class AddOneDriveStorageCommandRequest : AddStorageCommandRequest
    {
        public OneDriveStorageParameters StorageParameters { get; init; }
    }

    public sealed class AddSmbStorageCommandRequest : AddStorageCommandRequest
    {
        public SmbStorageParameters StorageParameters { get; init; }
    }

    /// <summary>
    /// StorageId is declared once here, so every vendor update request names its storage the same
    /// way.
    /// </summary>
    public abstract class UpdateStorageCommandRequest
    {
        public string StorageId { get; init; }
    }

    public sealed class UpdateAwsStorageCommandRequest : UpdateStorageCommandRequest
    {
        public AwsStorageParameters StorageParameters { get; init; }
    }

    public sealed class UpdateAzureBlobStorageCommandRequest : UpdateStorageCommandRequest
    {
        public AzureBlobStorageParameters StorageParameters { get; init; }
    }

    public sealed class UpdateBoxStorageCommandRequest : UpdateStorageCommandRequest
    {
        public BoxStorageParameters StorageParameters { get; init; }
    }

    public sealed class UpdateOneDriveStorageCommandRequest : UpdateStorageCommandRequest
    {
        public OneDriveStorageParameters StorageParameters { get; init; }
    }

    public sealed class UpdateSmbStorageCommandRequest : UpdateStorageCommandRequest
    {
        public SmbStorageParameters StorageParameters { get; init; }
    }

    /// <summary>
    /// Deletion needs only the id, so this request has no vendor subclasses.
    /// </summary>
    public sealed class DeleteStorageCommandRequest
    {
        public string StorageId { get; init; }
    }

    /// <summary>
    /// MediatR picks a handler by the request's runtime type. Each vendor subclass can therefore
    /// have its own handler, while all of them answer with the shared response base.
    /// </summary>
    internal abstract class CreateStorageCommandRequest : IRequest<CreateStorageCommandResponse>
    {
    }

    internal sealed class CreateAwsStorageCommandRequest : CreateStorageCommandRequest
    {
        public AwsStorageParameters StorageParameters { get; init; }
    }

    internal sealed class CreateAzureBlobStorageCommandRequest : CreateStorageCommandRequest
    {
        public AzureBlobStorageParameters StorageParameters { get; init; }
    }

    internal sealed class CreateBoxStorageCommandRequest : CreateStorageCommandRequest
    {
        public BoxStorageParameters StorageParameters { get; init; }
    }

    internal sealed class CreateOneDriveStorageCommandRequest : CreateStorageCommandRequest
    {
        public OneDriveStorageParameters StorageParameters { get; init; }
    }

    internal sealed class CreateSmbStorageCommandRequest : CreateStorageCommandRequest
    {
        public SmbStorageParameters StorageParameters { get; init; }
    }

    /// <summary>
    /// The vendor subclasses below add no members; only their type says which vendor produced the
    /// Storage.
    /// </summary>
    internal abstract class CreateStorageCommandResponse
    {
        public Storage Storage { get; init; }
    }

    internal sealed class CreateAwsStorageCommandResponse : CreateStorageCommandResponse
    {
    }

    internal sealed class CreateBlobStorageCommandResponse : CreateStorageCommandResponse
    {
    }

    internal sealed class CreateBoxStorageCommandResponse : CreateStorageCommandResponse
    {
    }

    /// <summary>
    /// Pairs the stored Storage with a vendor's new parameters, and the response returns the
    /// resulting Storage.
    /// </summary>
    internal abstract class AmendExistingStorageCommandRequest : IRequest<AmendExistingStorageCommandResponse>
    {
        public Storage ExistingStorage { get; init; }
    }

    internal sealed class AmendExistingAwsStorageCommandRequest : AmendExistingStorageCommandRequest
    {
        public AwsStorageParameters StorageParameters { get; init; }
    }

    internal sealed class AmendExistingAzureBlobStorageCommandRequest : AmendExistingStorageCommandRequest
    {
        public AzureBlobStorageParameters StorageParameters { get; init; }
    }

    internal sealed class AmendExistingBoxStorageCommandRequest : AmendExistingStorageCommandRequest
    {
        public BoxStorageParameters StorageParameters { get; init; }
    }

    internal sealed class AmendExistingOneDriveStorageCommandRequest : AmendExistingStorageCommandRequest
    {
        public OneDriveStorageParameters StorageParameters { get; init; }
    }

    internal sealed class AmendExistingSmbStorageCommandRequest : AmendExistingStorageCommandRequest
    {
        public SmbStorageParameters StorageParameters { get; init; }
    }

    internal abstract class AmendExistingStorageCommandResponse
    {
        public Storage Storage { get; init; }
    }

    internal sealed class AmendExistingAwsStorageCommandResponse : AmendExistingStorageCommandResponse
    {
    }

    internal sealed class AmendExistingAzureBlobStorageCommandResponse : AmendExistingStorageCommandResponse
    {
    }

    internal sealed class AmendExistingBoxStorageCommandResponse : AmendExistingStorageCommandResponse
    {
    }

    internal sealed class AmendExistingOneDriveStorageCommandResponse : AmendExistingStorageCommandResponse
    {
    }

    internal sealed class AmendExistingSmbStorageCommandResponse : AmendExistingStorageCommandResponse
    {
    }

    /// <summary>
    /// The vendor subclasses add nothing beyond Storage; they exist so a mediator can reach a
    /// vendor-specific validation handler.
    /// </summary>
    internal abstract class ValidateStorageCommandRequest : IRequest<StorageValidationResult>
    {
        public Storage Storage { get; init; }
    }

    internal sealed class ValidateAwsStorageCommandRequest : ValidateStorageCommandRequest
    {
    }

    internal sealed class ValidateAzureBlobStorageCommandRequest : ValidateStorageCommandRequest
    {
    }

    internal sealed class ValidateBoxStorageCommandRequest : ValidateStorageCommandRequest
    {
    }

    internal sealed class ValidateOneDriveStorageCommandRequest : ValidateStorageCommandRequest
    {
    }

    internal sealed class ValidateSmbStorageCommandRequest : ValidateStorageCommandRequest
    {
    }

    /// <summary>
    /// One request serves every vendor, since it carries only the built Storage.
    /// </summary>
    internal sealed class PersistStorageCommandRequest : IRequest<PersistStorageCommandResponse>
    {
        public Storage Storage { get; init; }
    }

    /// <summary>
    /// Public, unlike the other IRequest types here, so code outside the assembly can send this
    /// query and the two below.
    /// </summary>
    public sealed class CorePoolEmptyQueryRequest : IRequest<CorePoolEmptyQueryResponse>
    {
        public string CorePoolId { get; init; }
    }

    public sealed class StorageIdentityCheckQueryRequest : IRequest<StorageIdentityCheckQueryResponse>
    {
        public Storage Storage { get; init; }
    }

    /// <summary>
    /// Carries the whole Storage rather than an id, like the identity check above.
    /// </summary>
    public sealed class UserLimitExceededQueryRequest : IRequest<UserLimitExceededQueryResponse>
    {
        public Storage Storage { get; init; }
    }

    /// <summary>
    /// Final response of adding a storage. Its result codes cover a duplicate name, a failed test,
    /// a failed add and an empty core pool.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public sealed class AddStorageCommandResponse : RestResponse
    {
        /// <summary>
        /// This enum is internal, and the Result below hides RestResponse's own Result with it.
        /// </summary>
        internal enum ResultType
        {
            Success,
            FailedStorageWithSameNameExists,
            FailedToTestStorage,
            FailedToAddStorage,
            FailedAssociatedCorePoolIsEmpty,
        }

        /// <summary>
        /// Neither this Result nor the Storage below has a DataMember, so the data contract carries
        /// neither of them.
        /// </summary>
        internal new ResultType Result { get; init; }

        internal Storage Storage { get; init; }
    }
}
