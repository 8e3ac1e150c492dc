/*
 * Registers the named upload HttpClient, always with CertificateValidationHandler as its primary
 * handler. Outside performance mode, UploadMessageHandler is chained in front of it to record
 * upload progress.
 */
using jalridex.mdcs.common;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;

namespace jalridex.mdcs.scanning.service;

public static class UploadClientExtension
{
    public static void AddMdssHttpUploadClient(this IServiceCollection services)
    {
        // Registered as transient because AddHttpMessageHandler resolves a new handler instance
        // each time a handler pipeline is built.
        services.AddTransient<UploadMessageHandler>();
        if (EnvironmentVariable.PerformanceMode)
        {
            services
                .AddHttpClient(HttpClientName.UploadClient)
                .ConfigurePrimaryHttpMessageHandler<CertificateValidationHandler>();
        }
        else
        {
            services
                .AddHttpClient(HttpClientName.UploadClient)
                .ConfigurePrimaryHttpMessageHandler<CertificateValidationHandler>()
                .AddHttpMessageHandler<UploadMessageHandler>();
        }
    }
}
