/*
 * Four storage kinds, numbered implicitly 0 to 3 in declared order.
 */
namespace jalridex.mdcs.import.data
{
    public enum StorageTypeLegacy210
    {
        AmazonS3,
        OneDrive,
        Box,
        Smb
    }
}
