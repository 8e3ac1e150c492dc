/*
 * Request naming a storage by ID. The parameterless constructor leaves StorageId null.
 */
namespace jalridex.mdss.discovery;

[Serializable]
public sealed class GetStorageByIdRequest
{
    public GetStorageByIdRequest() { }

    public GetStorageByIdRequest(string storageId) => StorageId = storageId;

    public string? StorageId { get; set; }
}
