using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents the converted name of an object after it has been sanitized.
/// </summary>
[Serializable]
public sealed class ObjectCdrConvertedNameEventData {
	/// <summary>
	/// Initializes a new instance of the <see cref="jalridex.mdss.remediations.ObjectCdrConvertedNameEventData" /> class.
	/// </summary>
	/// <param name="cdrConvertedName">The name of the object after it has been sanitized.</param>
	/// <exception cref="System.ArgumentNullException"><paramref name="cdrConvertedName" /> is <see langword="null" />.</exception>
	public ObjectCdrConvertedNameEventData(string cdrConvertedName) {
		// A null name fails here, but the public setter accepts null later, so null-free is only
		// guaranteed right after construction.
		CdrConvertedName = cdrConvertedName ?? throw new ArgumentNullException(nameof(cdrConvertedName));
	}

	/// <summary>
	/// Gets or sets the name of an object after it has been sanitized.
	/// </summary>
	/// <value>The name of an object after it has been sanitized.</value>
	public string CdrConvertedName { get; set; }

	/// <summary>
	/// What happens to the original once the sanitized copy is in place (Keep when not given).
	/// </summary>
	public DeepCdrObjectHandlingType DeepCdrObjectHandlingType { get; set; }
}
