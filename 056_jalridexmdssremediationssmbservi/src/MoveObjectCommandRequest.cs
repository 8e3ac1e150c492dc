/*
 * Immutable input for a move: source and destination storage, the source object, the scan, the
 * download information and the original path. The constructor rejects a null for any of them. The
 * destination must be SMB storage because the handler passes it straight to an upload request.
 */
namespace jalridex.mdss.remediations.smb.service
{
	#region Usings

using MediatR;
using jalridex.mdcs.common;
using System;

#endregion

	#region Classes

	internal sealed class MoveObjectCommandRequest : IRequest<MoveObjectCommandResponse>
	{
		#region Properties

		public SmbStorageMessage DestinationStorage { get; }

		public ObjectMessage SourceObject { get; }

		public StorageMessage SourceStorage { get; }

		/// <summary>
		/// Used only to derive the processing type for the identity lookup.
		/// </summary>
		public ScanMessage Scan { get; }

		public DownloadObjectInformation ObjectDownloadInformation { get; }

		/// <summary>
		/// Used as the identity lookup key and in the failure message when no identity is found.
		/// </summary>
		public string OriginalObjectPath { get; }

		/// <summary>
		/// Init-only and not null-checked; it becomes the Account of the upload request.
		/// </summary>
		public AccountMessage DestinationAccount { get; init; }

		#endregion Properties

		#region Constructors

		public MoveObjectCommandRequest(
			StorageMessage source,
			SmbStorageMessage destination,
			ObjectMessage sourceObject,
			ScanMessage scan,
			DownloadObjectInformation objectDownloadInformation,
			string originalObjectPath)
		{
			SourceStorage = source ?? throw new ArgumentNullException(nameof(source));
			DestinationStorage = destination ?? throw new ArgumentNullException(nameof(destination));
			SourceObject = sourceObject ?? throw new ArgumentNullException(nameof(sourceObject));
			Scan = scan ?? throw new ArgumentNullException(nameof(scan));
			ObjectDownloadInformation =
				objectDownloadInformation ?? throw new ArgumentNullException(nameof(objectDownloadInformation));
			OriginalObjectPath =
				originalObjectPath ?? throw new ArgumentNullException(nameof(originalObjectPath));
		}

		#endregion Constructors
	}

	#endregion Classes
}
