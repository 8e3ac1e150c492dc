/*
 * Defines two exceptions deriving from BoxSdkRequestException that pass their message and inner
 * exception to its constructor.
 */
using System;
using Polly;


namespace jalridex.mdcs.box;

internal sealed class BoxCreateFolderException : BoxSdkRequestException
{
	public BoxCreateFolderException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}

public sealed class BoxObjectAlreadyExistsException : BoxSdkRequestException
{
	/// <summary>
	/// Only this assembly can construct it, but code elsewhere can still catch the public type.
	/// </summary>
	internal BoxObjectAlreadyExistsException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}
