using jalridex.mdcs.common;

namespace jalridex.mdss.remediations {

	/// <summary>
	/// Provides methods to extend the functionality of <see cref="ObjectMessage" /> objects.
	/// </summary>
	public static class ObjectMessageExtensions {

		/// <summary>
		/// Creates a copy of an object with explicit name and path.
		/// </summary>
		/// <param name="originalObject">The original object.</param>
		/// <param name="name">The object name.</param>
		/// <param name="path">The object path.</param>
		/// <returns>The object copy.</returns>
		public static ObjectMessage CreateCopy(this ObjectMessage originalObject, string? name = null, string? path = null)
			=> new ObjectMessage {
				Id = originalObject.Id,
				Name = name ?? originalObject.Name,
				Path = path ?? originalObject.Path,
				Hash = originalObject.Hash,
				LastModified = originalObject.LastModified,
				ScanId = originalObject.ScanId,
				Size = originalObject.Size,
				ObjectStorageMetadata = originalObject.ObjectStorageMetadata,
				ObjectTriggeredActions = originalObject.ObjectTriggeredActions,
				ObjectRemediationActions = originalObject.ObjectRemediationActions,
				PathForDisplay = originalObject.PathForDisplay };

		/// <summary>
		/// Gets an object containing logging information about this <see cref="ObjectMessage" />.
		/// </summary>
		/// <returns>A <see cref="TemplateLog" />
		/// containing logging information about this <see cref="ObjectMessage" />.</returns>
		public static TemplateLog GetLogInfo(this ObjectMessage objectBase) {
			// The ID part is left out when the ID is null, empty or whitespace, so the template
			// never logs a blank ID.
			return string.IsNullOrWhiteSpace(objectBase.Id)
				? new TemplateLog(
					"{objectName} (Path: {objectPath}; Hash: {objectHash}; Size: {objectSize})",
					objectBase.Name, objectBase.Path, objectBase.Hash, objectBase.Size)
				: new TemplateLog(
					"{objectName} (Path: {objectPath}; Hash: {objectHash}; Size: {objectSize}; ID: {objectId})",
					objectBase.Name, objectBase.Path, objectBase.Hash, objectBase.Size, objectBase.Id);
		}
	}
}
