/*
 * Declares a factory that builds a security checklist item update command for one storage id.
 */
namespace jalridex.mdcs.api.gateway
{
  public interface IStorageCommandFactory
  {
    IUpdateSecurityChecklistItemCommand UpdateSecurityChecklistItemCommand(string storageId, UpdateSecurityChecklistItemParameters updateSecurityChecklistParameters);
  }
}
