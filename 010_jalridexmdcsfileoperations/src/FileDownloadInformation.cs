/*
 * Memberless abstract base shared by the per-storage download request types.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.@file.operations;

public abstract class FileDownloadInformation
{
    
}
