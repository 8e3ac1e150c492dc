/*
 * Describes one tag to apply: its key, its custom values, its type and whether it is enabled.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace jalridex.mdss.remediations;
[Serializable]
public sealed class ObjectTagMessage {
	public ObjectTagMessage(ObjectTagKeyMessage objectTagKey, IEnumerable<ObjectTagValueMessage> customValues, TagType tagType, bool isEnabled) {
		ObjectTagKey = objectTagKey;
		CustomValues = customValues;
		TagType = tagType;
		IsEnabled = isEnabled;
	}

	/// <summary>
	/// JSON carries these properties under FileTagKey and FileTagType, so renaming the C#
	/// properties does not change the serialized names.
	/// </summary>
	[JsonPropertyName("FileTagKey")]
	public ObjectTagKeyMessage ObjectTagKey { get; set; }
	public IEnumerable<ObjectTagValueMessage> CustomValues { get; set; }

	[JsonPropertyName("FileTagType")]
	public TagType TagType { get; set; }
	public bool IsEnabled { get; set; }
}
