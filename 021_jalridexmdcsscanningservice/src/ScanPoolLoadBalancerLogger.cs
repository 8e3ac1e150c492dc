/*
 * Turns each scan-pool load balancer event into a Serilog entry through the static Log class.
 * Progress and success go out at Information, missing or duplicate state at Warning, and failed
 * refreshes at Error. Pool IDs, names and tenant IDs are passed as structured properties rather
 * than pasted into the text.
 */
using Microsoft.Extensions.Logging;
using Serilog;

namespace jalridex.mdcs.scanning.service;

#nullable enable

/// <summary>
/// Logger for ScanPoolLoadBalancerManager operations using Serilog.
/// </summary>
internal sealed class ScanPoolLoadBalancerLogger : IScanPoolLoadBalancerLogger
{
  /// <inheritdoc/>
  public void LogTryingToFindScanPools(string? tenantId)
  {
    // A null, empty or whitespace tenant ID picks the message without the TenantId property, so a
    // blank value never shows up as a property.
    if (string.IsNullOrWhiteSpace(tenantId))
    {
      Log.Information("Trying to find scan pools");
    }
    else
    {
      Log.Information("Trying to find scan pools for TenantId: {TenantId}", tenantId);
    }
  }

  /// <inheritdoc/>
  public void LogCouldNotRetrieveScanPools(string logMessage)
  {
    // The caller's text is used as the message template itself, so any braces in it are read as
    // placeholders.
    Log.Warning(logMessage);
  }

  /// <inheritdoc/>
  public void LogScanPoolsListEmpty(string logMessage)
  {
    Log.Warning(logMessage);
  }

  /// <inheritdoc/>
  public void LogSuccessfullyInitialized(string? tenantId)
  {
    // This uses the same blank-tenant check as LogTryingToFindScanPools, so a blank tenant ID gets
    // the shorter message.
    if (string.IsNullOrWhiteSpace(tenantId))
    {
      Log.Information("Successfully initialized load balancers");
    }
    else
    {
      Log.Information("Successfully initialized load balancers for TenantId: {TenantId}", tenantId);
    }
  }

  /// <inheritdoc/>
  public void LogCouldNotInitialize(Exception ex)
  {
    // The exception is passed first, so Serilog records it with its stack trace beside the
    // message.
    Log.Warning(ex, "Could not initialize load balancer. Waiting for scan pools to be added.");
  }

  /// <inheritdoc/>
  public void LogLoadBalancerAdded(string scanPoolId, string scanPoolName)
  {
    Log.Information(
      "Successfully added load balancer associated with pool ID {ScanPoolId} ({ScanPoolName}) to local cache",
      scanPoolId,
      scanPoolName
    );
  }

  /// <inheritdoc/>
  public void LogLoadBalancerAlreadyExists(string scanPoolId, string scanPoolName)
  {
    // This is only a Warning because a duplicate add keeps the balancer that is already cached.
    Log.Warning(
      "Tried to add load balancer associated with pool ID {ScanPoolId} ({ScanPoolName}) but it already exists in local cache",
      scanPoolId,
      scanPoolName
    );
  }

  /// <inheritdoc/>
  public void LogLoadBalancerRemoved(string scanPoolId)
  {
    Log.Information(
      "The load balancer associated with pool ID {ScanPoolId} was successfully removed from local cache",
      scanPoolId
    );
  }

  /// <inheritdoc/>
  public void LogLoadBalancerNotFoundForRemoval(string scanPoolId)
  {
    Log.Warning(
      "Tried to remove load balancer associated with pool ID {ScanPoolId} from local cache but it was not found",
      scanPoolId
    );
  }

  /// <inheritdoc/>
  public void LogLoadBalancerRefreshFailed(Exception ex, string scanPoolId)
  {
    // The pool ID goes in as a structured property, next to the exception.
    Log.Error(
      ex,
      "The load balancer associated with Scan Pool (ID: {ScanPoolId}) failed to be refreshed",
      scanPoolId
    );
  }

  /// <inheritdoc/>
  public void LogLoadBalancerRefreshed(string scanPoolId)
  {
    Log.Information(
      "The load balancer associated with Scan Pool ID {ScanPoolId} was refreshed",
      scanPoolId
    );
  }
}
