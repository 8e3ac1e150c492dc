/*
 * Two sealed exception types that carry only a message, each passing it straight to the base
 * Exception.
 */
using System;

namespace jalridex.mdss.remediations.service;

public sealed class InvalidObjectRemediationActionsException : Exception
{
    public InvalidObjectRemediationActionsException(string message) : base(message)
    {
    }
}

public sealed class RpcInternalException : Exception
{
    public RpcInternalException(string message) : base(message)
    {
    }
}
