/*
 * Loads detection files with a .scan or .cxm extension from the settings' auto-load folder, or
 * from its tenant organization subfolder when multitenancy is on. Each file's stream goes to the
 * caller's callback. Afterwards the file is deleted or moved into a Processed or Failed subfolder,
 * depending on the result and the two delete flags. Both public methods validate first, and
 * validation expands environment variables in AutoLoadFolder in place on the settings object.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;
using System.Text;

namespace Mimerex.Service.Providers.Detection;

internal class FileDetectionsLoader : IDetectionsLoader
{
    private readonly ILogger logger;
    private readonly IMimerexTenantService tenantService;

    public FileDetectionsLoader(ILogger logger, IMimerexTenantService tenantService)
    {
        this.logger = logger;
        this.tenantService = tenantService;
    }

    public void LoadSpecificDetection(int detectionId, IDetectionsLoader.LoadDetectionCallback loadDetection, MimerexServiceSettings asSettings, CancellationToken cancellationToken)
    {
        logger.LogTrace("{DetectionId}", detectionId);
        ValidateSettings(asSettings, loadDetection);

        // The first extension whose file exists is loaded and the search stops. With multitenancy
        // on, the tenant's organization subfolder is searched.
        StringBuilder pathBuilder = new StringBuilder(asSettings.AutoLoadFolder);
        if (tenantService.IsMultitenantEnabled)
        {
            pathBuilder.Append('\\');
            pathBuilder.Append(tenantService.GetCurrentTenant()?.Organization);
        }

        foreach (string extension in DetectionFileExtensions)
        {
            var filename = Path.Combine(pathBuilder.ToString(), detectionId + extension);
            if (File.Exists(filename))
            {
                bool loadingWasSuccessfull = LoadDetectionFile(filename, detectionId, loadDetection, cancellationToken);
                MoveOrDeleteDetectionFile(filename, asSettings, loadingWasSuccessfull, extension);
                break;
            }
        }
    }

    public void LoadDetections(IDetectionsLoader.LoadDetectionCallback loadDetection, int maximumDetectionsToLoad, MimerexServiceSettings asSettings, CancellationToken cancellationToken)
    {
        logger.LogTrace("{MaximumDetectionsToLoad}", maximumDetectionsToLoad);
        ValidateSettings(asSettings, loadDetection);

        StringBuilder pathBuilder = new StringBuilder(asSettings.AutoLoadFolder);
        if (tenantService.IsMultitenantEnabled)
        {
            pathBuilder.Append('\\');
            pathBuilder.Append(tenantService.GetCurrentTenant()?.Organization);
        }

        // A missing folder means nothing to load; the call returns without error.
        if (!Directory.Exists(pathBuilder.ToString()))
        {
            return;
        }

        foreach (string extension in DetectionFileExtensions)
        {
            // Take applies per extension, so a maximum of 10 can load 10 .scan and 10 .cxm files
            // in one call. EnumerateFiles lists only the top directory, so files already moved
            // into Processed or Failed are not picked up again.
            var detections = Directory.EnumerateFiles(pathBuilder.ToString(), "*" + extension)
                .Take(maximumDetectionsToLoad);
            foreach (var fileName in detections)
            {
                cancellationToken.ThrowIfCancellationRequested();
                bool loadingWasSuccessfull = LoadDetectionFile(fileName, null, loadDetection, cancellationToken);
                MoveOrDeleteDetectionFile(fileName, asSettings, loadingWasSuccessfull, extension);
            }
        }
    }

    private static void ValidateSettings(MimerexServiceSettings asSettings, IDetectionsLoader.LoadDetectionCallback loadDetection)
    {
        if (loadDetection is null)
        {
            throw new NullReferenceException("loadDetection is NULL");
        }

        if (asSettings.AutoLoadFolder is null)
        {
            throw new NullReferenceException("AutoLoadFolder settings is NULL");
        }

        // The expanded path is written back into the shared settings object, so later calls see
        // it. For example, "%ProgramData%\Scans" becomes the machine's actual folder.
        if (asSettings.AutoLoadFolder.Contains('%'))
        {
            asSettings.AutoLoadFolder = Environment.ExpandEnvironmentVariables(asSettings.AutoLoadFolder);
        }
    }

    private bool LoadDetectionFile(string fileName, int? manualRequestId, IDetectionsLoader.LoadDetectionCallback loadDetection, CancellationToken cancellationToken)
    {
        logger.LogTrace("{FileName}", fileName);
        cancellationToken.ThrowIfCancellationRequested();
        // The using declaration closes the stream when this method returns, which happens before
        // MoveOrDeleteDetectionFile runs, so the file is closed before it is moved or deleted.
        using var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);

        return loadDetection(fileStream, fileName, manualRequestId, cancellationToken);
    }

    private void MoveOrDeleteDetectionFile(string fileName, MimerexServiceSettings asSettings, bool wasLoadingSuccessfull, string extension)
    {
        logger.LogTrace("{Filename}, {LoadingWasSuccessfull}", fileName, wasLoadingSuccessfull);

        // Deleting takes precedence over moving: AutoLoadDeleteOnSucc governs successful loads and
        // AutoloadDeleteOnFail failed ones.
        if ((wasLoadingSuccessfull && asSettings.AutoLoadDeleteOnSucc) ||
                    (!wasLoadingSuccessfull && asSettings.AutoloadDeleteOnFail))
        {
            File.Delete(fileName);
            return;
        }

        var path = Path.GetDirectoryName(fileName);
        var filename = Path.GetFileNameWithoutExtension(fileName);
        if (path is null || filename is null)
        {
            throw new NullReferenceException();
        }

        var newPath = Path.Combine(path,
            wasLoadingSuccessfull ? "Processed" : "Failed",
            filename + extension);
        // Name clashes get a counter suffix: if Processed\17.scan exists the file becomes
        // 17[1].scan, then 17[2].scan, until a free name is found.
        int i = 1;
        while (File.Exists(newPath))
        {
            newPath = Path.Combine(path,
                wasLoadingSuccessfull ? "Processed" : "Failed",
                $"{filename}[{i}]{extension}");
            i++;
        }


        // The Processed or Failed subfolder is created on first use.
        var directory = Path.GetDirectoryName(newPath);
        if (directory is not null && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        File.Move(fileName, newPath);
    }

    private static readonly string[] DetectionFileExtensions = { ".scan", ".cxm" };
}
