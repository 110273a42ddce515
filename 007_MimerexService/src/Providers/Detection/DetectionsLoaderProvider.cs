/*
 * Chooses the detection loader for given service settings: the Azure storage loader when a storage
 * connection string is available, otherwise the folder-based file loader.
 */
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;

namespace Mimerex.Service.Providers.Detection;

internal class DetectionsLoaderProvider : ServiceBase, IDetectionsLoaderProvider
{
    private readonly ILoggerFactory loggerFactory;
    private readonly IMimerexTenantService tenantService;
    private readonly IConfiguration configuration;

    public DetectionsLoaderProvider(ILoggerFactory loggerFactory, IMimerexTenantService tenantService, IConfiguration configuration)
        : base(loggerFactory.CreateLogger<DetectionsLoaderProvider>())
    {
        this.loggerFactory = loggerFactory;
        this.tenantService = tenantService;
        this.configuration = configuration;
    }

    public IDetectionsLoader GetLoader(Mimerex.API.Common.Model.Database.MimerexServiceSettings asSettings)
    {
        if (asSettings is null)
        {
            throw new NullReferenceException("Service settings is NULL");
        }

        // Configuration wins unless blank, then the settings value is used.
        // AzureStorageDetectionsLoader resolves the string in the same order, so the chosen loader
        // and the connection it builds agree.
        var connectionString = configuration[AzureStorageDetectionsLoader.StorageConnectionConfigurationName];
        if (String.IsNullOrWhiteSpace(connectionString))
        {
            connectionString = asSettings.AutoLoadStorageConString;
        }

        if (!String.IsNullOrEmpty(connectionString))
        {
            return new AzureStorageDetectionsLoader(loggerFactory.CreateLogger<AzureStorageDetectionsLoader>(), tenantService, configuration);
        }

        // Reached when both sources are null or empty; the file loader then requires
        // AutoLoadFolder in the settings.
        return new FileDetectionsLoader(loggerFactory.CreateLogger<FileDetectionsLoader>(), tenantService);
    }
}
