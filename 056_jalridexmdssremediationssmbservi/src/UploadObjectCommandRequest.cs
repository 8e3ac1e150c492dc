/*
 * Immutable input for an upload: content stream, object message, target SMB storage, upload
 * location and source storage. The constructor rejects a null for any of them, and the account can
 * be supplied through an init-only property.
 */
namespace jalridex.mdss.remediations.smb.service
{
	#region Usings

using MediatR;
using jalridex.mdcs.common;
using System;
using System.IO;

#endregion

	#region Classes

	internal sealed class UploadObjectCommandRequest : IRequest<UploadObjectCommandResponse>
	{
		#region Properties

		public Stream ContentToUpload { get; }

		public ObjectMessage Object { get; }

		public SmbStorageMessage StorageToUpload { get; }

		/// <summary>
		/// The move handler passes the source object's name here.
		/// </summary>
		public string UploadLocation { get; }

		/// <summary>
		/// Init-only and not null-checked; the handler passes it to the upload information builder.
		/// </summary>
		public AccountMessage Account { get; init; }

		private StorageMessage SourceStorage { get; }

		#endregion Properties

		#region Constructors

		public UploadObjectCommandRequest(Stream contentToUpload, ObjectMessage objectMessage, SmbStorageMessage storageToUpload, string uploadLocation, StorageMessage sourceStorage)
		{
			ContentToUpload = contentToUpload ?? throw new ArgumentNullException(nameof(contentToUpload));
			Object = objectMessage ?? throw new ArgumentNullException(nameof(objectMessage));
			StorageToUpload = storageToUpload ?? throw new ArgumentNullException(nameof(storageToUpload));
			UploadLocation = uploadLocation ?? throw new ArgumentNullException(nameof(uploadLocation));
			SourceStorage = sourceStorage ?? throw new ArgumentNullException(nameof(sourceStorage));
		}

		#endregion Constructors
	}

	#endregion Classes
}
