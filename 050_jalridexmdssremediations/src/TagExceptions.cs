using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents an error thrown when an error occurs during tagging an object.
/// </summary>
public sealed class ModifyObjectTagException : Exception {
	/// <summary>
	/// Initializes a new instance of the
	/// <see cref="jalridex.mdss.remediations.ModifyObjectTagException" /> class.
	/// </summary>
	/// <param name="message">The message that describes the error.</param>
	public ModifyObjectTagException(string message) : base(message) { }
}

/// <summary>
/// Represents an error thrown when an error occurs during retrieving object tags.
/// </summary>
public sealed class RetrieveObjectTagException: Exception {
	/// <summary>
	/// Initializes a new instance of the
	/// <see cref="jalridex.mdss.remediations.RetrieveObjectTagException" /> class.
	/// </summary>
	/// <param name="message">The message that describes the error.</param>
	public RetrieveObjectTagException(string message) : base(message) { }
}

/// <summary>
/// Represents an error thrown when the tag limit is exceeded.
/// </summary>
public sealed class TagLimitReachedException : Exception {
	/// <summary>
	/// The message is fixed, so the tag count or limit is not recorded in the exception.
	/// </summary>
	public TagLimitReachedException() : base("Unable to add tags to file because tag limit was reached") { }
}
