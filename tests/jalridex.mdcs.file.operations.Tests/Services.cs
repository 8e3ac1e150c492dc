/*
 * Builds one shared ServiceProvider with the file-operations factories and everything they depend
 * on, and Get resolves services from it. The module initializer sets the AES pass-phrase variable,
 * if it is empty, before any test code runs, so secrets encrypted in tests use the same
 * pass-phrase as the factories.
 */
using System.Runtime.CompilerServices;
using jalridex.mdcs.amazon;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;
using jalridex.mdcs.smb.client;
using Microsoft.Extensions.DependencyInjection;

namespace jalridex.mdcs.file.operations.Tests;

/// <summary>
/// The file operations factories wired the way the post-actions service (019) registers them.
/// </summary>
internal static class Services
{
    /// <summary>
    /// A module initializer runs once, before any other code in this assembly, so the variable is
    /// set before Provider or any test creates an AES object.
    /// </summary>
    [ModuleInitializer]
    internal static void PassPhrase()
    {
        // The AES pass-phrase of 002's ManagedAesFactory comes from the environment (.ci/env.sh); any value does here.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable)))
            Environment.SetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable, "file-operations-tests");
    }

    /// <summary>
    /// Static, so the provider and its singletons live for the whole test run; each resolve of a
    /// transient factory creates a new one. The retry policy factories are registered as ready-made
    /// instances rather than as types.
    /// </summary>
    public static readonly ServiceProvider Provider = new ServiceCollection()
        .AddSingleton<IManagedAesFactory, ManagedAesFactory>()
        .AddSingleton<IFileApi, FileApi>()
        .AddSingleton<IFileOperationsServiceFactory, FileOperationsServiceFactory>()
        .AddSingleton<IFileInformationBuilderFactory, FileInformationBuilderFactory>()
        .AddSingleton<IBoxMetadataCloner, BoxMetadataCloner>()
        .AddSingleton<IGraphApiRetryPolicyFactory>(new GraphApiRetryPolicyFactory())
        .AddSingleton<ISmbApiRetryPolicyFactory>(new SmbApiRetryPolicyFactory())
        .AddSingleton<IBoxRetryPolicyFactory>(new BoxRetryPolicyFactory())
        .AddSingleton<IGraphServiceClientFactory, GraphServiceClientFactory>()
        .AddSingleton<IDriveRequestsFactory, DriveRequestsFactory>()
        .AddSingleton<IDriveItemsRequestsFactory, DriveItemsRequestsFactory>()
        .AddSingleton<IOneDriveFileOperationsRequestsFactory, OneDriveFileOperationsRequestsFactory>()
        .AddSingleton<IAmazonClientFactory, AmazonClientFactory>()
        .AddTransient<IBoxClientFactory, BoxClientFactory>()
        .AddTransient<IBoxRequestsFactory, BoxRequestsFactory>()
        .AddTransient<IBoxFileOperationsRequestsFactory, BoxFileOperationsRequestsFactory>()
        .AddTransient<IBoxItemsRequestsFactory, BoxItemsRequestsFactory>()
        .AddTransient<IBoxUsersRequestsFactory, BoxUsersRequestsFactory>()
        .AddTransient<IBoxGroupsRequestsFactory, BoxGroupsRequestsFactory>()
        .AddSingleton<IAzureBlobClientFactory, AzureBlobClientFactory>()
        .AddTransient<IBlobUploadRequestsFactory, BlobUploadRequestsFactory>()
        .BuildServiceProvider();

    /// <summary>
    /// GetRequiredService throws when T has no registration, so a missing registration fails at
    /// resolve time.
    /// </summary>
    public static T Get<T>() where T : notnull => Provider.GetRequiredService<T>();
}
