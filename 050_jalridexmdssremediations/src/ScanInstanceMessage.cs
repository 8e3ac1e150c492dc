using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents a scan instance message.
/// </summary>
[Serializable]
public sealed class ScanInstanceMessage {
	/// <summary>
	/// Since the MDSS 9.0 release, this property is no longer relevant to the GetScanData API.
	/// </summary>
	/// <value>The key to be used in authenticating a request, if available.</value>
	public string ApiKey { get; set; }

	/// <summary>
	/// The URL of the GetScanData API.
	/// </summary>
	public required string Url { get; set; }

	/// <summary>
	/// The scan instance type.
	/// </summary>
	public required ScanInstanceType ScanInstanceType { get; set; }

	/// <summary>
	/// The Core Session cookie of a user logged in on Metadefender Core.
	/// </summary>
	/// <value>
	/// This property is optional. It is required when using the <see cref="ScanInstanceType.DeepCDR" />
	/// or <see cref="ScanInstanceType.DynamicRescan" /> remediation action types.
	/// </value>
	/// <remarks>
	/// <para>
	/// MDSS application generates a session on MetaDefender Core and uses this token for further communication.
	/// </para>
	/// <para>
	/// However, Deep CDR and Dynamic Rescan actions will not be able to use the tokens generated on MetaDefender Core
	/// side for its session, so a user is required to be logged in on MetaDefender Core in order to the perform the
	/// DCDR rescan and construct any information sent to EventBus to proceed with the DCDR rescan action.
	/// </para>
	/// <para>The value of this property will be the content of the <c>Core-Session</c> cookie.
	/// The contents of the cookie might look as follows:
	/// </para>
	/// <c>Core-Session=78321044-5d52-43fd-bb61-452dba0ec3e4; Path=/; HttpOnly</c>
	/// <para>
	/// The value of this property in such an example will be <c>78321044-5d52-43fd-bb61-452dba0ec3e4</c>,
	/// which is what Metadefender Core gives back in its response when logging in.
	/// </para>
	/// </remarks>
	public string MdCoreSessionCookie { get; set; }

	/// <summary>
	/// Gets or sets the name of the resulting object after error 553 is resolved for DeepCDR remediation action.
	/// </summary>
	public string CdrConvertedName { get; set; }
}
