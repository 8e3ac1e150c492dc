/*
 * Abstract base for serialized storage descriptions. The protected parameterless constructor
 * leaves the non-nullable members unset for derived types or serializers. The other constructor
 * copies the id and name from a Storage model, converts its type and both scan configurations
 * through dedicated converters, and attaches an optional core pool.
 */
using System;
using System.Runtime.Serialization;

using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public abstract class StorageDto
{
    [DataMember]
    public string Id { get; set; } = null!;

    [DataMember]
    public string Name { get; set; } = null!;

    [DataMember]
    public StorageTypeDto StorageType { get; set; } = null!;

    [DataMember]
    public NewFilesScanConfigDto NewFilesScanConfig { get; set; } = null!;

    [DataMember]
    public PostActionsScanConfigDto PostActionsScanConfig { get; set; } = null!;

    [DataMember]
    public CorePoolDto? CorePoolDto { get; set; }

    protected StorageDto()
    {
    }

    /// <summary>
    /// Both storage and storage.ScanConfig must be non-null, because both are dereferenced without
    /// checks.
    /// </summary>
    protected StorageDto(Storage storage, CorePoolDto? corePoolDto)
    {
        this.Id = storage.Id;
        this.Name = storage.Name;
        this.StorageType = StorageTypeToStorageTypeDtoConverter.Convert(storage.StorageType);
        this.NewFilesScanConfig =
            NewFilesScanConfigToNewFilesScanConfigDtoConverter.Convert(storage.ScanConfig.NewFilesScanConfig);
        this.PostActionsScanConfig =
            PostActionsScanConfigToPostActionsScanConfigDtoConverter
                .Convert(storage.ScanConfig.PostActionsScanConfig);

        this.CorePoolDto = corePoolDto;
    }
}
