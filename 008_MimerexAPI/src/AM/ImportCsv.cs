using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.CsvImport;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.AM;

/// <summary>
/// Contains methods to support CSV file importing.
/// </summary>
public static class ImportCsv
{
    /// <summary>
    /// Runs CSV file import.
    /// </summary>
    /// <param name="settings">Import settings.</param>
    /// <returns>Returns <c>true</c> if importing finished successfully, otherwise returns <c>false</c>.</returns>
    public static bool Run(ImportCsvSettings settings) => ActionInvoker<ICsvImporter>.InvokeAction(service => service.Run(settings));

    /// <summary>
    /// Gets AM.Import CSV columns information form
    /// </summary>
    /// <param name="settings">Import settings.</param>
    public static CsvImportFileColumnsModel GetImportColumnsInfo(ImportCsvSettings settings) =>
        ActionInvoker<ICsvImporter>.InvokeAction(service => service.GetColumnsInfo(settings));

    /// <summary>
    /// Runs CSV file import.
    /// </summary>
    /// <param name="settings">Import settings.</param>
    /// <returns>Returns <c>true</c> if importing finished successfully, otherwise returns <c>false</c>.</returns>
    [Obsolete("RunImportCsv is deprecated, please use Run instead.")]
    public static bool RunImportCsv(ImportCsvSettings settings) => Run(settings);
}
