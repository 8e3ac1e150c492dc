/*
 * Holds the user id and optional folder id of a directory being discovered, serializable by data
 * contract or Json.NET; both values must be non-null when constructed.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace jalridex.mdss.discovery.box.service
{
	[DataContract]
	internal sealed class BoxDirectoryDetails
	{
		public BoxDirectoryDetails(string userId)
		{
			UserId = userId ?? throw new ArgumentNullException(nameof(userId));
			// An empty folder id makes GetFolderId resolve the folder from the configured path, or
			// fall back to "0".
			FolderId = string.Empty;
		}

		[JsonConstructor]
		public BoxDirectoryDetails(string userId, string folderId)
		{
			UserId = userId ?? throw new ArgumentNullException(nameof(userId));
			FolderId = folderId ?? throw new ArgumentNullException(nameof(folderId));
		}

		[DataMember]
		public string UserId { get; set; }

		[DataMember]
		public string FolderId { get; set; }
	}
}
