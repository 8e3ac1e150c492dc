/*
 * A RestRequest for uploads that must also carry a file id and a tenant id, both required at
 * initialization.
 */
using System.Net.Http;

namespace jalridex.mdcs.common;

public sealed class UploadRestRequest(HttpMethod method, string url) : RestRequest(method, url)
{
    public required string FileId { get; init; }
    public required string TenantId { get; init; }
}
