/*
 * Distinguishes a plain file (0) from a file version (1).
 */
namespace jalridex.mdss.discovery;

public enum ObjectType
{
    File = 0,
    FileVersion = 1,
}
