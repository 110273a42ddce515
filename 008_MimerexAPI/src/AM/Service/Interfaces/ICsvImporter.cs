/*
 * CSV import contract in which Run and GetColumnsInfo share the ImportCsvSettings input, while
 * RunImport takes already-wrapped data.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Model.CsvImport;

namespace Mimerex.API.AM.Service.Interfaces
{
    public interface ICsvImporter
    {
        bool Run(ImportCsvSettings settings);
        bool RunImport(CsvImporter.CsvDataWrapper data);
        CsvImportFileColumnsModel GetColumnsInfo(ImportCsvSettings settings);
    }
}
