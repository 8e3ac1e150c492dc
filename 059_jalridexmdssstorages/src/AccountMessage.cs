/*
 * Wraps one required credentials string so that events can pass an account's credentials.
 */
using System;

namespace jalridex.mdss.storages;

[Serializable]
public sealed class AccountMessage
{
    public required string Credentials { get; set; }
}
