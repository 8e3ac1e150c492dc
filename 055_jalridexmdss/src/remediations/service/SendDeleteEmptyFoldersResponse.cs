using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// Response for deleting empty folders.
/// </summary>
public sealed class SendDeleteEmptyFoldersResponse : HandlerResponse;
