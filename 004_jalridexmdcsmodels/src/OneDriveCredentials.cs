namespace jalridex.mdcs.models
{
	/// <summary>
	/// Listed in StorageCredentials' BsonKnownTypes so stored documents deserialize as this type.
	/// </summary>
	public sealed class OneDriveCredentials : StorageCredentials
	{
		public string TenantId { get; set; }

		public string ClientId { get; set; }

		public string ClientSecret { get; set; }
    }
}
