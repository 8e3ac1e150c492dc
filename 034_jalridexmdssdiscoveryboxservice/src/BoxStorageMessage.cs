using jalridex.mdcs.box;
using System.Runtime.Serialization;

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
		/// <param name="scanConfig"></param>
		/// <param name="boxStorageSource"></param>
		/// <param name="boxStorageCredentials"></param>
		public BoxStorageMessage(
			string name,
			ScanConfigMessage scanConfig,
			BoxSourceMessage boxStorageSource,
			BoxCredentialsMessage boxStorageCredentials) : base(name, scanConfig,
																new StorageTypeMessage(
																	DiscoveryStorageProtocolType.BoxStorage))
		{
			// The storage type is fixed to BoxStorage by the base call, so callers cannot pass
			// another protocol.
			BoxStorageSource = boxStorageSource;
			BoxStorageCredentials = boxStorageCredentials;
		}

		/// <summary>
		/// The Box storage source.
		/// </summary>
		[DataMember(Name = "Source")]
		public BoxSourceMessage BoxStorageSource { get; set; }

		/// <summary>
		/// The Box Storage Credentials.
		/// </summary>
		[DataMember(Name = "StorageCredentials")]
		public BoxCredentialsMessage BoxStorageCredentials { get; set; }
	}
}
