/*
 * MediatR request to add a core pool, answered with an AddCorePoolCommandResponse. The name is
 * required and must be 3 to 30 characters long.
 */
using MediatR;

using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public sealed class AddCorePoolCommandRequest : IRequest<AddCorePoolCommandResponse>
{
    [DataMember]
    [Required, MinLength(3), MaxLength(30)]
    public string Name { get; set; }
}
