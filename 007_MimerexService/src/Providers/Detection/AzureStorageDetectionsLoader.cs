/*
 * Loads detection files from Azure Blob Storage. It picks blobs tagged status 'uploaded' from a
 * per-tenant container and streams each one to the caller's callback. Afterwards it deletes the
 * blob on success or retags it 'failed' so later queries skip it. Both public entry points
 * validate first, build the container client the same way and share LoadBlob and TagOrDeleteBlob.
 * A connection string in configuration takes precedence over the one in the service settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Services.Interfaces;
using Azure;
using Azure.Identity;
using Azure.Storage.Blobs;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Providers.Detection;

internal class AzureStorageDetectionsLoader : IDetectionsLoader
{
    /// <summary>
    /// Configuration key that DetectionsLoaderProvider also reads; a non-blank value here overrides
    /// AutoLoadStorageConString.
    /// </summary>
    public const string StorageConnectionConfigurationName = "StorageConnectionString";
    private readonly ILogger logger;
    private readonly IMimerexTenantService tenantService;
    private readonly IConfiguration configuration;

    public AzureStorageDetectionsLoader(ILogger logger, IMimerexTenantService tenantService, IConfiguration configuration)
    {
        this.logger = logger;
        this.tenantService = tenantService;
        this.configuration = configuration;
    }

    public void LoadDetections(IDetectionsLoader.LoadDetectionCallback loadDetection, int maximumDetectionsToLoad, MimerexServiceSettings asSettings, CancellationToken cancellationToken)
    {
        logger.LogTrace("{MaximumDetectionsToLoad}", maximumDetectionsToLoad);
        ValidateSettings(asSettings, loadDetection);

        cancellationToken.ThrowIfCancellationRequested();
        
        var containerClient = CreateContainerClient(asSettings);

        // A missing container counts as no detections: the call returns without loading anything
        // or throwing.
        if (!containerClient.Exists(cancellationToken))
        {
            return;
        }

        // The tag filter runs on the service, and Take caps how many matches are handled per call.
        // For example, 50 uploaded blobs with a maximum of 20 loads 20 and leaves 30 for a later
        // call.
        var query = containerClient.FindBlobsByTags("status='uploaded'", cancellationToken).Take(maximumDetectionsToLoad);
        foreach (var item in query)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A storage request failure for one blob is swallowed so the loop moves on to the next
            // blob; other exceptions, including cancellation, still propagate.
            try
            {
                var blobName = item.BlobName;
                var blobClient = containerClient.GetBlobClient(blobName);

                LoadBlob(loadDetection, blobName, blobClient, null, cancellationToken);
            }
            catch (RequestFailedException)
            {
            }
        }
    }

    public void LoadSpecificDetection(int detectionId, IDetectionsLoader.LoadDetectionCallback loadDetection, MimerexServiceSettings asSettings, CancellationToken cancellationToken)
    {
        logger.LogTrace("{DetectionId}", detectionId);
        ValidateSettings(asSettings, loadDetection);

        cancellationToken.ThrowIfCancellationRequested();

        var containerClient = CreateContainerClient(asSettings);
        try
        {
            var blobClient = containerClient.GetBlobClient(detectionId.ToString());
            IDictionary<string, string> tags = blobClient.GetTags(null, cancellationToken).Value.Tags;

            // The blob is named by the detection id as text, so detection 42 reads blob "42", and
            // it loads only while tagged 'uploaded'. A missing blob makes GetTags throw
            // RequestFailedException, which the catch below swallows.
            if (tags.TryGetValue("status", out var value) && value == "uploaded")
            {
                LoadBlob(loadDetection, blobClient.Name, blobClient, detectionId, cancellationToken);
            }
        }
        catch (RequestFailedException)
        {
        }
    }

    private void LoadBlob(IDetectionsLoader.LoadDetectionCallback loadDetection, string blobName, BlobClient blobClient, int? detectionId, CancellationToken cancellationToken)
    {
        bool loadingWasSuccessfull;

        // The read stream is disposed before TagOrDeleteBlob runs, so the blob is no longer being
        // read when it is deleted or retagged.
        using (var stream = blobClient.OpenRead(cancellationToken: cancellationToken))
        {
            loadingWasSuccessfull = loadDetection(stream, blobName, detectionId, cancellationToken);
        }

        TagOrDeleteBlob(blobClient, loadingWasSuccessfull, cancellationToken);
    }

    private void ValidateSettings(MimerexServiceSettings asSettings, IDetectionsLoader.LoadDetectionCallback loadDetection)
    {
        if (loadDetection is null)
        {
            throw new NullReferenceException("loadDetection is NULL");
        }

        // Passes when the settings value is non-null even if configuration is blank, or when
        // configuration has a value.
        if (asSettings.AutoLoadStorageConString is null && String.IsNullOrWhiteSpace(configuration[StorageConnectionConfigurationName]))
        {
            throw new NullReferenceException("AutoLoadStorageConString settings is NULL");
        }
    }

    private BlobContainerClient CreateContainerClient(MimerexServiceSettings asSettings)
    {
        var connectionString = configuration[StorageConnectionConfigurationName];

        if (String.IsNullOrWhiteSpace(connectionString))
        {
            connectionString = asSettings.AutoLoadStorageConString;
        }

        BlobServiceClient blobServiceClient;
        // An absolute URI is taken as the account endpoint and authenticated with
        // DefaultAzureCredential, with browser sign-in excluded so the service never waits on a
        // prompt. Any other value is parsed as a connection string.
        if (Uri.TryCreate(connectionString, UriKind.Absolute, out var connectionUri))
        {
            var credential = new DefaultAzureCredential(new DefaultAzureCredentialOptions() { ExcludeInteractiveBrowserCredential = true });
            blobServiceClient = new BlobServiceClient(connectionUri, credential);
        }
        else
        {
            blobServiceClient = new BlobServiceClient(connectionString);

        }

        // The container is "detections", or with multitenancy "detections-" plus the current
        // tenant's organization, e.g. "detections-org1". With no current tenant the name becomes
        // "detections-".
        StringBuilder containerNameBuilder = new StringBuilder("detections");
        if (tenantService.IsMultitenantEnabled)
        {
            containerNameBuilder.Append('-');
            containerNameBuilder.Append(tenantService.GetCurrentTenant()?.Organization);
        }
        
        BlobContainerClient containerClient = blobServiceClient.GetBlobContainerClient(containerNameBuilder.ToString());

        return containerClient;
    }

    private void TagOrDeleteBlob(BlobClient blobClient, bool wasLoadingSuccessfull, CancellationToken cancellationToken)
    {
        logger.LogTrace("{BlobName}, {LoadingWasSuccessfull}", blobClient.Name, wasLoadingSuccessfull);
        // On failure the blob's existing tags are kept and only status is set to 'failed', so the
        // status='uploaded' query no longer returns it.
        if (wasLoadingSuccessfull)
        {
            blobClient.Delete(cancellationToken: cancellationToken);
        }
        else
        {
            var tags = blobClient.GetTags(cancellationToken: cancellationToken).Value.Tags;
            tags["status"] = "failed";
            blobClient.SetTags(tags, cancellationToken: cancellationToken);
        }
    }
}
