/*
 * Sealed exception that always carries a message and an inner exception, and only its own assembly
 * can construct it.
 */
using System;

namespace jalridex.mdcs.import.data
{
  public sealed class ImportConfigUpgradeException : Exception
  {
      internal ImportConfigUpgradeException(string message, Exception innerException)
          : base(message, innerException)
      {
      }
  }
}
