/*
 * Holds a storage member's Id, Name and NameUrl, each starting as an empty string instead of null.
 */
namespace jalridex.mdss.core.infrastructure
{
    using System;
	[Serializable]
	public sealed class StorageMemberDto
	{
		public string Id { get; set; } = string.Empty;
		public string Name { get; set; } = string.Empty;
		public string NameUrl { get; set; } = string.Empty;
    }
}
