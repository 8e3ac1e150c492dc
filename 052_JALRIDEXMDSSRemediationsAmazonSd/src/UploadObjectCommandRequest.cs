/*
 * Carries everything needed to upload one object, namely a content stream, an object description,
 * the target storage, an upload location and the source storage, as a MediatR request answered
 * with an UploadObjectCommandResponse. Account is optional and set through an object initializer.
 */
using System;
using System.IO;
using MediatR;

namespace jalridex.mdss.remediations.amazonsdk.service;

internal sealed class UploadObjectCommandRequest : IRequest<UploadObjectCommandResponse>
{
	/// <summary>
	/// Throws ArgumentNullException for any null argument, so the five values set here are non-null
	/// once construction succeeds.
	/// </summary>
	public UploadObjectCommandRequest(Stream contentToUpload, ObjectMessage objectMessage,
		AmazonSdkStorageMessage storageToUpload, string uploadLocation, StorageMessage sourceStorage)
	{
		ContentToUpload = contentToUpload ?? throw new ArgumentNullException(nameof(contentToUpload));
		Object = objectMessage ?? throw new ArgumentNullException(nameof(objectMessage));
		StorageToUpload = storageToUpload ?? throw new ArgumentNullException(nameof(storageToUpload));
		UploadLocation = uploadLocation ?? throw new ArgumentNullException(nameof(uploadLocation));
		SourceStorage = sourceStorage ?? throw new ArgumentNullException(nameof(sourceStorage));
	}

	public Stream ContentToUpload { get; }

	public ObjectMessage Object { get; }

	public AmazonSdkStorageMessage StorageToUpload { get; }

	public string UploadLocation { get; }

	/// <summary>
	/// Account is not checked for null and stays null unless an initializer sets it.
	/// </summary>
	public AccountMessage Account { get; init; }

	private StorageMessage SourceStorage { get; }
}
