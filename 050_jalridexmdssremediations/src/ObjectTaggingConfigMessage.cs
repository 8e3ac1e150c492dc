/*
 * Wraps the list of tags to apply, which is serialized under the JSON name FileTags.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace jalridex.mdss.remediations;
[Serializable]
public sealed class ObjectTaggingConfigMessage {
	[JsonPropertyName(nameof(ObjectTaggingConfigMessage.FileTags))]
	public required IEnumerable<ObjectTagMessage> FileTags { get; set; }
}
