/*
 * Declares choosing a file operations service by storage type.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.@file.operations
{
    public interface IFileOperationsServiceFactory
    {
        IFileOperationsService CreateFileOperationsService(StorageType storageType);
    }
}
