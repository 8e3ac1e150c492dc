/*
 * How remediation disposes of a file: delete it or move it.
 */
namespace jalridex.mdcs.models;

public enum MoveDeleteRemediationHandlingType
{
    Delete,
    Move
}
