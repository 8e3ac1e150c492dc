/*
 * Serializable error summary and details taken from an exception.
 */
using System;

namespace jalridex.mdss.remediations;

[Serializable]
public sealed class RemediationError
{
    public RemediationError() { }
    public RemediationError(Exception exception)
    {
        // A null exception leaves both Summary and Details null instead of throwing.
        if (exception is null)
        {
            return;
        }

        Summary = exception.Message;
        // ToString adds the type name, stack trace and inner exceptions to the message.
        Details = exception.ToString();
    }

    public string Summary { get; set; }
    public string Details { get; set; }
}
