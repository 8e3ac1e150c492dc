/*
 * Serializable request holding an optional storage ID, set through the property or the
 * one-argument constructor; the parameterless constructor leaves it null.
 */
namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public sealed class GetStorageByIdRequest
{
    public string? StorageId { get; set; }

    public GetStorageByIdRequest()
    {
    }

    public GetStorageByIdRequest(string? storageId) => StorageId = storageId;
}
