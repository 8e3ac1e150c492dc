/*
 * Three serializable data holders: query data that identifies a stored object by path, storage
 * hash, storage id, processing type and modified time; data for creating and linking an object
 * identity, which adds an identity type and a remediation type; and an RPC response that carries
 * one workflow. The constructors copy their arguments unchanged, and every property has a public
 * setter, so values can be replaced after construction.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations.service
{
    [Serializable]
    public sealed class ObjectIdentityQueryData
    {
        /// <summary>
        /// Assigns each argument to its property with no checks, so null or empty strings are kept
        /// as given.
        /// </summary>
        public ObjectIdentityQueryData(string objectPath, string storageObjectHash, string storageId, ProcessingType processingType, DateTime lastModifiedTime)
        {
            ObjectPath = objectPath;
            StorageObjectHash = storageObjectHash;
            StorageId = storageId;
            ProcessingType = processingType;
            LastModifiedTime = lastModifiedTime;
        }

        public string ObjectPath { get; set; }
        public string StorageObjectHash { get; set; }
        public string StorageId { get; set; }
        public ProcessingType ProcessingType { get; set; }
        public DateTime LastModifiedTime { get; set; }
    }

    [Serializable]
    public sealed class CreateAndLinkObjectIdentityData
    {
        /// <summary>
        /// The same object data as the query type, but named Path and LastModifiedDate here instead
        /// of ObjectPath and LastModifiedTime; arguments are stored unchecked.
        /// </summary>
        public CreateAndLinkObjectIdentityData(string storageObjectHash, string path, string storageId, ProcessingType processingType, ObjectIdentityType objectIdentityType, IdentityActionRemediationType remediationType, DateTime lastModifiedDate)
        {
            StorageObjectHash = storageObjectHash;
            Path = path;
            StorageId = storageId;
            ProcessingType = processingType;
            ObjectIdentityType = objectIdentityType;
            RemediationType = remediationType;
            LastModifiedDate = lastModifiedDate;
        }

        public string StorageObjectHash { get; set; }
        public string Path { get; set; }
        public string StorageId { get; set; }
        public ProcessingType ProcessingType { get; set; }
        public ObjectIdentityType ObjectIdentityType { get; set; }
        public IdentityActionRemediationType RemediationType { get; set; }
        public DateTime LastModifiedDate { get; set; }
    }

    [Serializable]
    public sealed class GetSingleWorkflowResponse : RpcResponse
    {
        /// <summary>
        /// Null until assigned; this is the only member the response adds beyond what RpcResponse
        /// carries.
        /// </summary>
        public WorkflowDto Workflow { get; set; }
    }


}
