/*
 * Declares choosing an information builder by storage type.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.@file.operations
{
    public interface IFileInformationBuilderFactory
    {
        IFileInformationBuilder CreateFileInformationBuilder(StorageType storageType);
    }
}
