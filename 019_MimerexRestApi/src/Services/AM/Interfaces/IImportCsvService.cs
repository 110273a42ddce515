/*
 * Declares one asynchronous CSV import that returns a response model.
 */
using Mimerex.RestApi.Models.AM;

namespace Mimerex.RestApi.Services.AM.Interfaces;

public interface IImportCsvService
{
    Task<ImportCsvResponse> ImportCsv(ImportCsv importCsv);        
}
