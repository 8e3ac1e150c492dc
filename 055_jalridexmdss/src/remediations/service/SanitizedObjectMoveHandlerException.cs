using System;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// Represents an exception that is thrown when an error occurs in the SanitizedObjectMoveHandler.
/// </summary>
#pragma warning disable CA1032 // Implement standard exception constructors
public sealed class SanitizedObjectMoveHandlerException(string message) : Exception(message);
#pragma warning restore CA1032 // Implement standard exception constructors
