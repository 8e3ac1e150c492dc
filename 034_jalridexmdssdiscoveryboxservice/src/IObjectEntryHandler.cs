/*
 * Builds one scan's object information from a Box file, its user and its folder path.
 */
using Box.V2.Models;

namespace jalridex.mdss.discovery.box.service;

internal interface IObjectEntryHandler
{
    ObjectInformation CreateObjectInformation(BoxFile storageObject, BoxUser user, string scanId, string folderPath, string? objectId = null);
}
