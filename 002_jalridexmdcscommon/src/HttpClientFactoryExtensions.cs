/*
 * Registers the named BasicClient HttpClient with a 100-second timeout, a JSON accept header and
 * CertificateValidationHandler as its primary handler. Its certificate policy therefore follows
 * the environment variable.
 */
using System;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;

namespace jalridex.mdcs.common;

public static class HttpClientName
{
    public static readonly string BasicClient = "Client";
    public static readonly string UploadClient = "UploadClient";
}

public static class HttpClientService
{
    public static void AddMdssHttpClient(this IServiceCollection services)
    {
        // ConfigurePrimaryHttpMessageHandler<T> resolves the handler from the container, so the
        // handler must be registered here. The factory then manages its lifetime.
        services.AddTransient<CertificateValidationHandler>();
        services.AddHttpClient(HttpClientName.BasicClient, c =>
        {
            c.Timeout = TimeSpan.FromSeconds(100);
            c.DefaultRequestHeaders.Add("accept", "application/json");
        }).ConfigurePrimaryHttpMessageHandler<CertificateValidationHandler>();
    }
}
