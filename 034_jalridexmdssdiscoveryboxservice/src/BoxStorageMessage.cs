using jalridex.mdcs.box;
using jalridex.mdcs.common;
using Newtonsoft.Json;

namespace jalridex.mdss.discovery.box.service
{
	/// <summary>
	/// The storage message for the box service.
	/// </summary>
	internal sealed class BoxStorageMessage : StorageMessage
	{
		/// <summary>
		/// Initializes a new instance of <see cref="BoxStorageMessage"/>
		/// </summary>
		/// <param name="name"></param>
		/// <param name="boxStorageSource"></param>
		/// <param name="boxStorageCredentials"></param>
		public BoxStorageMessage(
			string name,
			BoxSourceMessage boxStorageSource,
			BoxCredentialsMessage boxStorageCredentials) : base(name,
																new StorageTypeMessage(
																	StorageProtocolType.BoxSdk))
		{
			// The storage type is fixed to BoxSdk by the base call, so callers cannot pass
			// another protocol.
			BoxStorageSource = boxStorageSource;
			BoxStorageCredentials = boxStorageCredentials;
		}

		/// <summary>
		/// The Box storage source.
		/// </summary>
		[JsonProperty("Source")]
		[JsonConverter(typeof(JsonTextConverter<BoxSourceMessage>))]
		public BoxSourceMessage BoxStorageSource { get; set; }

		/// <summary>
		/// The Box Storage Credentials.
		/// </summary>
		[JsonProperty("StorageCredentials")]
		public BoxCredentialsMessage BoxStorageCredentials { get; set; }

		/// <summary>
		/// The storage as the central discovery sends it, with the credentials of its account.
		/// </summary>
		public static BoxStorageMessage? Read(string storageMetadata, string? accountMetadata)
		{
			var storageMessage = DeserializerDataHelper.DeserializeMessage<BoxStorageMessage>(storageMetadata);
			var accountMessage = string.IsNullOrWhiteSpace(accountMetadata) ? null : JsonParser<AccountMessage>.Deserialize(accountMetadata);
			if (storageMessage is not null && !string.IsNullOrWhiteSpace(accountMessage?.Credentials))
			{
				storageMessage.BoxStorageCredentials = JsonParser<BoxCredentialsMessage>.Deserialize(accountMessage.Credentials);
			}

			return storageMessage;
		}
	}
}
