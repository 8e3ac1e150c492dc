namespace jalridex.mdss.core.infrastructure;


/// <summary>
/// Thrown when a record, a scan for example, is not found in the database
/// </summary>
public sealed class MissingDbRecordException : Exception
{
	/// <summary>
	/// This defaults to File when the caller does not name which prerequisite was missing.
	/// </summary>
	public MissingPrerequisite MissingPrerequisite { get; }

	/// <summary>
	/// Initializes a new instance of the MissingDbRecordException class with a specified error message.
	/// </summary>
	/// <param name="message">
	/// The message that describes the error.
	/// </param>
	public MissingDbRecordException(string message, MissingPrerequisite missingPrerequisite = MissingPrerequisite.File)
		: base(message)
	{
		MissingPrerequisite = missingPrerequisite;
	}

}
