/*
 * Turns a listed S3 object into one scan's object information.
 */
using Amazon.S3.Model;

namespace jalridex.mdss.discovery.amazonsdk.service;

internal interface IObjectEntryHandler
{
    ObjectInformation CreateObjectInformation(S3Object s3Object, string scanId, string? objectId = null);
}
