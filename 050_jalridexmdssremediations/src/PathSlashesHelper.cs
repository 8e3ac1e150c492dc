using jalridex.mdcs.common;

using System.Security.Cryptography;

namespace jalridex.mdss.remediations;
public static class PathSlashesHelper {
	/// <summary>
	/// SMB (CIFS) paths use backslashes and every other protocol uses forward slashes, for example
	/// "a/b" becomes "a\b" on SMB.
	/// </summary>
	public static string FixPath(this string objectName, ProtocolType protocolType) {
		switch (protocolType) {
			case ProtocolType.Smb:
				if (objectName.Contains('/')) {
					return objectName.Replace('/', '\\');
				}
				break;
			default:
				if (objectName.Contains('\\')) {
					return objectName.Replace('\\', '/');
				}
				break;
		}
		return objectName;
	}
}
