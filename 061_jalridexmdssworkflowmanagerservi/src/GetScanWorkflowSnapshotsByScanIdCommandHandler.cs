/*
 * Returns the scan workflow snapshots recorded for one scan, read from a cache and converted to
 * DTOs. For an export request it also decrypts credentials in place on those DTOs: those of each
 * snapshot's account, and those of each move or copy remediation. Remediation credentials sit
 * inside a JSON configuration string, which is deserialized, updated and serialized back. The
 * first decryption or JSON failure abandons the whole result and returns a generic error response.
 * Decryption goes through CredentialHelper, using the injected scope factory and the current
 * tenant ID.
 */
using jalridex.mdcs.common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class GetScanWorkflowSnapshotsByScanIdCommandHandler
    : IRequestHandler<GetScanWorkflowSnapshotsByScanIdCommandRequest, GetScanWorkflowSnapshotsByScanIdCommandResponse>
{
    private IServiceScopeFactory _serviceScopeFactory;
    private IEventBusTenantProvider _eventBusTenantProvider;
    /// <summary>
    /// Built once per handler instance by the factory rather than injected directly.
    /// </summary>
    private readonly ICachedProvider<ScanWorkflowSnapshotCacheDto> _scanWorkflowSnapshotCachedProvider;
    
    public GetScanWorkflowSnapshotsByScanIdCommandHandler(
        ICachedProviderFactory cachedProviderFactory,
        IServiceScopeFactory serviceScopeFactory,
        IEventBusTenantProvider eventBusTenantProvider)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _eventBusTenantProvider = eventBusTenantProvider;
        _scanWorkflowSnapshotCachedProvider = cachedProviderFactory.CreateScanWorkflowSnapshotCachedProvider();
    }
   
    public async Task<GetScanWorkflowSnapshotsByScanIdCommandResponse> Handle(
        GetScanWorkflowSnapshotsByScanIdCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // GetByScanId is reached through the concrete ScanWorkflowSnapshotCachedProvider type, so
        // the factory must return that type or the cast throws InvalidCastException.
        var cachedWorkflowSnapshots = await ((ScanWorkflowSnapshotCachedProvider)_scanWorkflowSnapshotCachedProvider).GetByScanId(
            request.ScanId, cancellationToken);
        
        var workflowSnapshots = cachedWorkflowSnapshots
            .Select(ScanWorkflowSnapshotConverter.ConvertToDto).ToList();

        // Finding no snapshots is reported as Success with an empty list; the not-found key and
        // message are only informational.
        if (workflowSnapshots.Count == 0)
        {
            Log.Debug("Could not retrieve any workflow snapshots for {ScanId}", request.ScanId);
            return new GetScanWorkflowSnapshotsByScanIdCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ScanWorkflowSnapshots = [],
                ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_SNAPSHOT_NOT_FOUND",
                ResponseMessage = "No ScanWorkflowSnapshots were found for ScanId"
            };   
        }

        // IsExport is nullable, and both null and false skip decryption, so the stored credentials
        // are returned as they are.
        if (request.IsExport is true)
        {
            foreach(var snapshot in workflowSnapshots)
            {
                if (snapshot.Account != null)
                {
                    // Account credentials fail only on a null result, whereas the remediation path
                    // below also rejects blank results.
                    var processedCredentials = ProcessCredentials(snapshot.Account.Credentials);
                    if (processedCredentials == null)
                    {
                        Log.Error("Failed to decrypt account credentials for the scan workflow snapshot with ID {ScanWorkflowSnapshot}", snapshot.Id);
                        return CreateErrorResponse();
                    }
                    
                    // Writes the decrypted value into the DTO that is returned to the caller.
                    snapshot.Account.Credentials = processedCredentials;
                }

                foreach (var remediation in snapshot.Workflow.Remediations)
                {
                    // A non-null return is an error response to pass straight back; null means
                    // this remediation was handled or needed nothing.
                    var remediationCredentialsResponse = ProcessRemediationCredentials(snapshot, remediation);
                    if (remediationCredentialsResponse != null)
                        return remediationCredentialsResponse;
                }
            }
        }
        
        return new GetScanWorkflowSnapshotsByScanIdCommandResponse()
        {
            Result = HandlerResponse.ResultType.Success,
            ScanWorkflowSnapshots = workflowSnapshots
        };
    }

    /// <summary>
    /// Returns null on success or when nothing applies, so callers treat any non-null value as the
    /// failure response to return.
    /// </summary>
    private GetScanWorkflowSnapshotsByScanIdCommandResponse ProcessRemediationCredentials(ScanWorkflowSnapshotDto scanWorkflowSnapshot,
        RemediationDto remediation)
    {
        // Only move and copy remediations are processed here; remediations of every other type are
        // left untouched.
        if (remediation.HandlingType != RemediationHandlingType.MoveFile
            && remediation.HandlingType != RemediationHandlingType.CopyFile)
        {
            return null;
        }

        var moveCopyConfigDto =
            JsonParser<MoveCopyRemediationConfigDto>.Deserialize(remediation.Configuration);

        if (moveCopyConfigDto == null)
        {
            Log.Error("Failed to deserialize remediation configuration for scan workflow snapshot with ID {ScanWorkflowSnapshotId}",
                scanWorkflowSnapshot.Id);
            return CreateErrorResponse();
        }

        var processedCredentials = ProcessCredentials(
            moveCopyConfigDto.DestinationAccountInformation.Credentials);
        
        if (string.IsNullOrWhiteSpace(processedCredentials))
        {
            Log.Error("Failed to decrypt remediation credentials for scan workflow snapshot with ID {ScanWorkflowSnapshotId}",
                scanWorkflowSnapshot.Id);
            return CreateErrorResponse();
        }
        
        moveCopyConfigDto.DestinationAccountInformation.Credentials = processedCredentials;
        
        // The configuration is held on the remediation as a JSON string, so the decrypted
        // credentials appear in the response only after this re-serialization.
        var updatedConfigurationJson =
            JsonParser<MoveCopyRemediationConfigDto>.Serialize(moveCopyConfigDto);

        if (string.IsNullOrWhiteSpace(updatedConfigurationJson))
        {
            Log.Error("Failed to serialize updated remediation configuration for scan workflow snapshot with ID {ScanWorkflowSnapshotId}",
                scanWorkflowSnapshot.Id);
            return CreateErrorResponse();
        }
        
        remediation.Configuration = updatedConfigurationJson;
        
        return null;
    }

    /// <summary>
    /// Decrypts using the current tenant's ID.
    /// </summary>
    private string ProcessCredentials(string encryptedCredentials)
    {
        return CredentialHelper.ProcessCredentials(
            encryptedCredentials, _serviceScopeFactory, CredentialAction.Decrypt, _eventBusTenantProvider.TenantId);
    }
    
    /// <summary>
    /// The key and the message are the same plain text.
    /// </summary>
    private static GetScanWorkflowSnapshotsByScanIdCommandResponse CreateErrorResponse()
    {
        return new GetScanWorkflowSnapshotsByScanIdCommandResponse
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseKey = "An error occurred",
            ResponseMessage = "An error occurred"
        };
    }
}
