/*
 * Parameterless MediatR query for the current license and its validation status.
 */
using MediatR;

namespace jalridex.mdcs.license.client;

public sealed class GetLicenseQueryRequest : IRequest<GetLicenseQueryResponse>;
