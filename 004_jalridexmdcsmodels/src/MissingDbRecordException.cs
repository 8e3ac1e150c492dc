/*
 * Reports a missing database record and which prerequisite was missing; File is recorded unless
 * another is given.
 */
namespace jalridex.mdcs.models;

public sealed class MissingDbRecordException : Exception
{
    public MissingPrerequisite MissingPrerequisite { get; }

    public MissingDbRecordException(string message, MissingPrerequisite missingPrerequisite = MissingPrerequisite.File)
        : base(message)
    {
        MissingPrerequisite = missingPrerequisite;
    }
}
