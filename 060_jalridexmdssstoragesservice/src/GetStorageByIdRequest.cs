/*
 * Wraps one storage ID; the constructor throws ArgumentNullException for a null ID, so a freshly
 * built request always holds a non-null value.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
    public sealed class GetStorageByIdRequest
    {
        public GetStorageByIdRequest(string storageId)
        {
            StorageId = storageId ?? throw new ArgumentNullException(nameof(storageId));
        }

        public string StorageId { get; set; }
    }
}
