using jalridex.mdss.discovery;

namespace jalridex.mdss.discovery.box.service
{
	/// <summary>
	/// The helper for discovery information.
	/// </summary>
	internal static class DiscoveryInformationHelper
	{
		/// <summary>
		/// Returns the folder details.
		/// </summary>
		/// <param name="discoveryInformation"></param>
		/// <returns></returns>
		public static string GetFolderDetails(DiscoveryInformation discoveryInformation)
		{
			// Folder details come back only for directory discovery whose DirectoryDetails
			// deserialize as BoxDirectoryDetails. Anything else, including a payload that
			// deserializes to null, gives an empty string.
			return discoveryInformation is not DirectoryDiscoveryInformation directoryDiscoveryInformation
					   ? string.Empty
					   : DeserializerDataHelper.DeserializeMessage<BoxDirectoryDetails>(directoryDiscoveryInformation.DirectoryDetails) is not null
							 ? discoveryInformation.GetFolderDetails()
							 : string.Empty;
		}
	}
}
