/*
 * MediatR request to change the name of the core pool identified by Id. Both fields are required,
 * and the new name must be 3 to 30 characters long.
 */
using MediatR;

using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public sealed class UpdateCorePoolCommandRequest : IRequest<UpdateCorePoolCommandResponse>
{
    [DataMember]
    [Required]
    public string Id { get; set; }

    [DataMember]
    [Required, MinLength(3), MaxLength(30)]
    public string Name { get; set; }
}
