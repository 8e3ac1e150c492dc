/*
 * Declares creation of a command that acts on other storages, either after an update, given old
 * and new versions, or after a delete.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
  public interface IUpdateOtherStoragesCommandFactory
  {
    IUpdateOtherStoragesCommand CreateForUpdate(Storage oldStorage, Storage updatedStorage);

    IUpdateOtherStoragesCommand CreateForDelete(Storage deletedStorage);
  }
}
