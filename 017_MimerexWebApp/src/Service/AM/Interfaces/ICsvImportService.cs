/*
 * An uploaded file yields a Guid. Check, import and progress each take an import model, and a
 * sample CSV comes back in memory.
 */
using Mimerex.API.AM.Model.CsvImport;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.ImportCSV;
using Microsoft.AspNetCore.Http;
using System;
using System.IO;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface ICsvImportService
    {
        void RunImport(ImportCSVModel model);
        void RunCheck(ImportCSVModel model);
        Guid UploadFile(IFormFile importFile);
        void SaveSettingsToProfile(SetUpImportModel model);
        Import Get(int id);
        ImportCsvProgress GetImportProgress(ImportCSVModel import);
        /// <summary>
        /// Returns the sample as a MemoryStream rather than as a path or a byte array.
        /// </summary>
        MemoryStream GenerateSampleCsv();
    }
}
