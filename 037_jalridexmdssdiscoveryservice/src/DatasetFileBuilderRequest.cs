using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.discovery.service;

/// <summary>
/// Represents a request to initiate the build of a dataset file based on object information and discovery data.
/// </summary>
/// <param name="ObjectInformation">The metadata and source configuration of the object being processed.</param>
/// <param name="DiscoveryData">The discovery results or collected data payload to be structured into a dataset.</param>
internal sealed record DatasetFileBuilderRequest(
    ObjectInformation ObjectInformation,
    DiscoveryData DiscoveryData,
    ObjectIdentityDto objectIdentity
) : IRequest<DatasetFileBuilderResponse>;
