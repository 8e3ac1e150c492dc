/*
 * Holds a shared string constant, named as the suffix for files marked for deletion.
 */
namespace jalridex.mdcs.file.operations;

public static class FileOperationConstants
{
   public const string FileMarkedForDeletionSuffix = "_temp";
}
