namespace jalridex.mdcs.models;

/// <summary>
/// Keep is 0; same values as DeepCdrOriginalFileHandlingType.
/// </summary>
public enum DeepCdrOriginalObjectHandlingType
{
    Keep,
    Encrypt,
    Delete
}
