/*
 * Returns folder details only for directory discovery information whose DirectoryDetails
 * deserialize to OneDriveDirectoryDetails; any other input, or a null deserialization result,
 * yields an empty string.
 */
namespace jalridex.mdss.discovery.onedrive.service;

internal static class DiscoveryInformationHelper
{
    public static string GetFolderDetails(DiscoveryInformation discoveryInformation) =>
        discoveryInformation is not DirectoryDiscoveryInformation directoryDiscoveryInformation
            ? string.Empty
            : DeserializerDataHelper.DeserializeMessage<OneDriveDirectoryDetails>(directoryDiscoveryInformation.DirectoryDetails) != null
                ? DiscoveryInformationExtensions.GetFolderDetails(discoveryInformation)
                : string.Empty;
}
