/*
 * Joins the scanned and scan-failed handler contracts without adding members.
 */
namespace jalridex.mdcs.post.actions.service;

internal interface IFileTaggerHandler : IPostActionHandler, IPostActionScanFailedHandler
{
}
