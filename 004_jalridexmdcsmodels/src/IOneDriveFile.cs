/*
 * Gives access to the File model behind a drive item.
 */
namespace jalridex.mdcs.models;

public interface IOneDriveFile
{
    File File { get; }
}
