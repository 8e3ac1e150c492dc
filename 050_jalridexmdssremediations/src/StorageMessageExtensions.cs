using jalridex.mdcs.common;

namespace jalridex.mdss.remediations;

/// <summary>
/// Provides methods to extend the functionality of objects with type <see cref="StorageMessage" />.
/// </summary>
public static class StorageMessageExtensions {
	/// <summary>
	/// Gets an object containing logging information about this <see cref="StorageMessage" />.
	/// </summary>
	/// <returns>A <see cref="TemplateLog" />
	/// containing logging information about this <see cref="StorageMessage" />.</returns>
	public static TemplateLog GetLogInfo(this StorageMessage storageBase) {
		// Logs only the name and ID, not the client ID or storage type.
		return new TemplateLog("(name: {storageName}, id: {storageId})", storageBase.Name, storageBase.Id);
	}
}
