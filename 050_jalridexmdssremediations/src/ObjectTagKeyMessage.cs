/*
 * Holds a tag key as a pair of names, one default and one custom.
 */
using System;

namespace jalridex.mdss.remediations;
[Serializable]
public sealed class ObjectTagKeyMessage {
	public ObjectTagKeyMessage(string defaultName, string customName) {
		DefaultName = defaultName;
		CustomName = customName;
	}

	public string DefaultName { get; set; }
	public string CustomName { get; set; }
}
