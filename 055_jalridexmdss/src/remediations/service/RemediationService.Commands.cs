/*
 * Defines a MediatR request that carries a file id and an error message and yields no response
 * value.
 */
using MediatR;

namespace jalridex.mdss.remediations.service;

internal sealed record MarkFileAsFailedRequest(string fileId, string ErrorMessage) : IRequest;
