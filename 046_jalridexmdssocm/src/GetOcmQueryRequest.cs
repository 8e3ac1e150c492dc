/*
 * Parameterless MediatR query, answered by GetOcmQueryHandler with a GetOcmQueryResponse.
 */
using MediatR;

namespace jalridex.mdss.ocm;

public sealed class GetOcmQueryRequest : IRequest<GetOcmQueryResponse>;
