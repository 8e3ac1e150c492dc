/*
 * Defines the serialized shape of an Azure Blob storage entry for the gateway, and the converter
 * that builds it from the domain AzureBlobStorage model. The DataMember names fix the wire keys,
 * so the credentials object goes out as StorageCredentials even though the property is named
 * AzureBlobCredentials.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.models;
using jalridex.mdss.singlesignon;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class AzureBlobStorageGatewayMessage
    {
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "StorageCredentials")]
        public AzureBlobCredentialsMessage AzureBlobCredentials { get; set; }

        [DataMember(Name = "Source")]
        public AzureBlobSourceMessage AzureBlobSource { get; set; }
    }

    internal static class StorageToStorageMessageConverter
    {
        public static AzureBlobStorageGatewayMessage ConvertAzureBlob(AzureBlobStorage storage)
        {
            // Copies the four credential fields and the container into new message objects. A null
            // StorageCredentials or Source on the input throws NullReferenceException here.
            return new()
            {
                Name = storage.Name,

                AzureBlobCredentials = new AzureBlobCredentialsMessage
                {
                    ClientId = storage.StorageCredentials.ClientId,
                    ClientSecret = storage.StorageCredentials.ClientSecret,
                    StorageAccount = storage.StorageCredentials.StorageAccount,
                    TenantId = storage.StorageCredentials.TenantId
                },
                AzureBlobSource = new AzureBlobSourceMessage()
                {
                    Container = storage.Source.Container
                }
            };
        }
    }
}
