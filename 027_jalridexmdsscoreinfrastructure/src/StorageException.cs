namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Indicates an error from the interaction of services with the database instance
/// </summary>
public sealed class StorageException : Exception
{
	/// <summary>
	/// This defaults to File when no prerequisite is passed.
	/// </summary>
	public MissingPrerequisite MissingPrerequisite { get; }

	/// <summary>
	/// Initializes a new instance of the StorageException class with a specified error message.
	/// </summary>
	/// <param name="message">
	/// The message that describes the error.
	/// </param>
	public StorageException(string message, MissingPrerequisite missingPrerequisite = MissingPrerequisite.File) : base(message)
	{
		MissingPrerequisite = missingPrerequisite;
	}

	/// <summary>
	/// Initializes a new instance of the StorageException class with a specified error
	/// message and a reference to the inner exception that is the cause of this exception.
	/// </summary>
	/// <param name="message">
	/// The message that describes the error.
	/// </param>
	/// <param name="innerException">
	/// The exception that is the cause of the current exception.
	/// If the innerException parameter is not a null reference,
	/// the current exception is raised in a catch block that handles the inner exception.
	/// </param>
	public StorageException(string message, Exception innerException, MissingPrerequisite missingPrerequisite = MissingPrerequisite.File) : base(message, innerException)
	{
		// The inner-exception overload keeps the same File default.
		MissingPrerequisite = missingPrerequisite;
	}
}
