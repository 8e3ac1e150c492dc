using Newtonsoft.Json;

namespace jalridex.mdcs.common;

public static class SerializationHelper
{
    /// <summary>
    /// Writes a "$type" marker ("FullName, AssemblyName") wherever the declared type differs from
    /// the actual one, so abstract members such as Storage come back as their concrete types.
    /// </summary>
    public static JsonSerializerSettings DefaultWithTypeNameHandling => new()
    {
        TypeNameHandling = TypeNameHandling.Auto,
        TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple
    };
}
