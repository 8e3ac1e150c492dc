#nullable enable

using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using jalridex.mdcs.common;
using jalridex.mdss.downloader;

using Serilog;

namespace jalridex.mdss.remediations;

/// <summary>
/// Provides methods to manipulate the <see cref="System.IO.Stream" /> of objects being remediated.
/// </summary>
/// <seealso cref="jalridex.mdss.remediations.IStreamHelper" />
public sealed class StreamHelper : IStreamHelper {
	public StreamHelper(IFileApi fileApi) {
		_fileApi = fileApi ?? throw new ArgumentNullException(nameof(fileApi));
	}

	/// <summary>
	/// Asynchronously creates an instance of <see cref="System.IO.Stream" /> from the specified
	/// <see cref="jalridex.mdss.downloader.ContentData" />.
	/// </summary>
	/// <param name="contentData">The content data.</param>
	/// <returns>
	/// An instance of  <see cref="System.IO.Stream" />.
	/// </returns>
	public async Task<Stream?> CreateFromContentData(ContentData contentData, CancellationToken cancellationToken) {
		// Ensure that the operation was not canceled
		cancellationToken.ThrowIfCancellationRequested();

		// The stream below opens this file in Open mode, so the file must already exist.
		var filePath = _fileApi.CreateTempFile();
		var fileStream = _fileApi.CreateRemovableFileStream(filePath, FileMode.Open, FileAccess.ReadWrite);
		using var httpContent = contentData.ToHttpContent();
		await httpContent.CopyToAsync(fileStream, cancellationToken);
		// The position is reset so readers start at the first byte and not at the end of the copy.
		fileStream.ResetPosition();

		Log.Logger.TempFileCreated(filePath, fileStream.Length, isRemovable: true, "Create Stream from ContentData");

		// The caller owns this stream; it is created removable so the temp file can be cleaned up.
		return fileStream;
	}

	private readonly IFileApi _fileApi;
}
