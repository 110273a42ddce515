using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Utils;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mimerex.API.AM.Model.SwLibrary;

/// <summary>
/// The software library file: gzip-compressed JSON of <see cref="SwLibJsonModel"/> (camel-case
/// names, nulls left out), as GenerateLibraryService writes it. UpgradeAsync loads one into the
/// database.
/// </summary>
public class SwLibrary(ISwLibRepository swLibRepository)
{
    public static JsonSerializerOptions GetJsonSerializerOptions()
    {
        return new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        };
    }

    /// <summary>
    /// Replaces the library's companies, products, packs and images with the file's, then
    /// substitutes products and refreshes licence coverage, trials and statistics, and records the
    /// library date. Returns false when an update step was cancelled.
    /// </summary>
    public async Task<bool> UpgradeAsync(Stream stream, DateTime newSwLibDate, CancellationToken cancellationToken)
    {
        SwLibJsonModel lib;
        try
        {
            if (stream.CanSeek)
                stream.Position = 0;
            using var json = GZipUtil.Decompress(stream);
            lib = await JsonSerializer.DeserializeAsync<SwLibJsonModel>(json, GetJsonSerializerOptions(), cancellationToken)
                ?? throw new InvalidDataException("Empty software library.");
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            throw new JsonDecompressOperationFailed("Error while loading software library JSON data.", ex);
        }

        var certifiedBy = lib.Certificator;
        if (!await swLibRepository.UpdateCompaniesAsync(lib.Companies, certifiedBy, cancellationToken)
            || !await swLibRepository.UpdateProductsAsync(lib.Products, certifiedBy, cancellationToken)
            || !await swLibRepository.UpdateProductPacksAsync(lib.ProductPacks, certifiedBy, cancellationToken)
            || !await swLibRepository.SubstituteProductsAsync(cancellationToken)
            || !await swLibRepository.UpdateRegImagesAsync(lib.RegImages, certifiedBy, cancellationToken)
            || !await swLibRepository.UpdateFileImagesAsync(lib.FileImages, certifiedBy, cancellationToken)
            || !await swLibRepository.RefreshLicProductCoverageAsync(cancellationToken)
            || !await swLibRepository.RefreshLicTrialAsync(cancellationToken)
            || !await swLibRepository.UpdateStatisticsForSwLibTablesAsync(cancellationToken))
        {
            return false;
        }

        swLibRepository.SetDatabaseSwLibDate(newSwLibDate);

        if (swLibRepository.IsEvaluationAllDetectionsAfterDownloadEnabled())
        {
            return await swLibRepository.PlanAllSwDetectionEvaluationAsync(cancellationToken);
        }
        return true;
    }
}
