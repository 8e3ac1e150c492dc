using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;


/// <summary>
/// Request for OnDemandReprocessCommand
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class OnDemandReprocessCommandRequest : IRequest<OnDemandReprocessCommandResponse>
{
	/// <summary>
	/// Gets the scanned object
	/// </summary>
	public required ScanDto Scan { get; init; }

	/// <summary>
	/// Gets the workflow id
	/// </summary>
	public required string WorkflowId { get; init; }

	/// <summary>
	/// Gets the protocol type
	/// </summary>
	public StorageProtocolType StorageProtocolType { get; init; }

	/// <summary>
	/// Gets the passwords
	/// </summary>
	public IEnumerable<string> Passwords { get; init; }

	/// <summary>
	/// Gets the file enumeration filter
	/// </summary>
	public FileEnumerationFilter? FileEnumerationFilter { get; init; }

	/// <summary>
	/// Gets the reprocess type
	/// </summary>
	public required OnDemandReprocessType ReprocessType { get; init; }

	/// <summary>
	/// Gets the File IDs
	/// </summary>
	public IEnumerable<string>? FileIds { get; init; }

	/// <summary>
	/// Gets the user info of the action
	/// </summary>
	public required UserInfo UserInfo { get; init; }
}
