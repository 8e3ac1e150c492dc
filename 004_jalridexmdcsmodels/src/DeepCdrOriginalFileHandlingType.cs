/*
 * What happens to the original file after deep CDR sanitization: keep it, encrypt it or delete it.
 */
namespace jalridex.mdcs.models;

public enum DeepCdrOriginalFileHandlingType
{
    Keep,
    Encrypt,
    Delete
}
