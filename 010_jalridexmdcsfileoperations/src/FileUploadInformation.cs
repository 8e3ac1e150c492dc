/*
 * Abstract upload base that holds the target storage and the stream to send, both internal and
 * init-only.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.@file.operations;

public abstract class FileUploadInformation
{
    internal Storage Storage { get; init; }
    internal Stream UploadStream { get; init; }
}
