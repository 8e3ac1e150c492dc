/*
 * Serializable request body carrying the id of one storage to look up.
 */
using System;

namespace jalridex.mdcs.scanning.service;

[Serializable]
public sealed class GetStorageByIdRequest
{
    public string StorageId { get; set; }
}
