using System;

namespace jalridex.mdss.remediations {
	/// <summary>
	/// Represents an error that is thrown when trying to upload an empty file to Azure Files.
	/// </summary>
	/// <remarks>
	/// Please note that empty files are correctly uploaded to AWS S3 and Azure Blob Storage.
	/// </remarks>
	public sealed class EmptyFileException: Exception {
		/// <summary>
		/// Gets a <see cref="System.String" />
		/// that describes the reason for the error.
		/// </summary>
		/// <value>A <see cref="System.String" />
		/// that describes the reason for the error.</value>
		public const string ErrorMessage =
			"Unable to upload 0B file to Azure Files. " +
			"For more information regarding this, please consult our documentation.";

		/// <summary>
		/// Initializes a new instance of the <see cref="EmptyFileException" /> class.
		/// </summary>
		/// <param name="errorMessage">The error message.</param>
		public EmptyFileException(string errorMessage): base(errorMessage) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="EmptyFileException" /> class.
		/// </summary>
		public EmptyFileException() { }

		/// <summary>
		/// Returns a <see cref="System.String" />
		/// that represents this instance.
		/// </summary>
		/// <returns>A <see cref="System.String" />
		/// that represents this instance.</returns>
		public override string ToString() =>
			"Limitation: " + Message + " \n" + ErrorMessage;
	}
}
