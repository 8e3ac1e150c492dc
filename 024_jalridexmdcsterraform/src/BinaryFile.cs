/*
 * Holds a named byte array, the payload carried by script and state documents.
 */
namespace jalridex.mdcs.terraform;

public sealed class BinaryFile
{
    public string? Name { get; set; }
    public byte[]? Content { get; init; }
}
