/*
 * Builds structured log templates, each paired with an argument array, that describe a Box file or
 * item; each {placeholder} is filled in order from the array. A missing size becomes 0 and a
 * missing modification time becomes DateTimeHelper.MinValueUtc, so each array keeps one value per
 * placeholder.
 */
using Box.V2.Models;
using jalridex.mdcs.box;
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery.box.service
{
	/// <summary>
	/// The Box item extensions.
	/// </summary>
	internal static class BoxItemExtensions
	{
		/// <summary>
		/// Returns the log info of <paramref name="boxFile"/>.
		/// </summary>
		/// <param name="boxFile"></param>
		/// <returns></returns>
		internal static TemplateLog GetLogInfo(this BoxFile boxFile)
		{
			// The owner's name is added only when OwnedBy is set. The template and the array
			// change together, so a placeholder and its value must be added or removed as a pair.
			return boxFile.OwnedBy is not null
					   ? new TemplateLog("(objectPath: {objectPath}; objectSize: {objectSize}; objectHash: {objectHash}; objectLastModified: {objectLastModified}; objectOwnerName: {objectOwnerName})",
										 new object[]
										 {
											 boxFile.GetFullPath(),
											 boxFile.Size ?? 0,
											 boxFile.Sha1,
											 boxFile.ModifiedAt ?? DateTimeHelper.MinValueUtc,
											 boxFile.OwnedBy.Name
										 })
					   : new TemplateLog("(objectPath: {objectPath}; objectSize: {objectSize}; objectHash: {objectHash}; objectLastModified: {objectLastModified})",
										 new object[]
										 {
											 boxFile.GetFullPath(),
											 boxFile.Size ?? 0,
											 boxFile.Sha1,
											 boxFile.ModifiedAt ?? DateTimeHelper.MinValueUtc
										 });
		}

		/// <summary>
		/// Returns the log info of <paramref name="boxItem"/>.
		/// </summary>
		/// <param name="boxItem"></param>
		/// <returns></returns>
		internal static TemplateLog GetLogInfo(this BoxItem boxItem)
		{
			// The general item variant carries no hash or owner, only path, size and modification
			// time.
			return new TemplateLog("(objectPath: {objectPath}; objectSize: {objectSize}; objectLastModified: {objectLastModified})",
								   new object[]
								   {
									   boxItem.GetFullPath(),
									   boxItem.Size ?? 0,
									   boxItem.ModifiedAt ?? DateTimeHelper.MinValueUtc
								   });
		}
	}
}
