/*
 * Bundles the state of one CSV import run: its setup settings, progress, flags, action and record
 * id. The public constructor loads the import file into the settings before copying their
 * RecordId, and the private constructor lets Json.NET deserialize instances.
 */
using System;
using Mimerex.WebApp.Models.Common;
using Mimerex.API.AM.Model.CsvImport;
using Newtonsoft.Json;



namespace Mimerex.WebApp.Models.ImportCSV
{
    public class ImportCSVModel
    {
        public SetUpImportModel importSettings;

        public ImportCsvProgress importProgress;

        public bool RunsInBackground { get; set; } = true;

        public bool SkipCheck;

        public ImportAction ImportAction { get; set; }

        public int RecordId { get; set; }

        public bool OnlyCheckImport = true;

        [JsonConstructor]
        private ImportCSVModel() { }

        public ImportCSVModel(SetUpImportModel importSettings)
        {
            importSettings.LoadImportFile();
            this.importSettings = importSettings;
            this.RecordId = importSettings.RecordId;
        }

        /// <summary>
        /// Builds the key under which a run is cached; SetUpImportModel.GetOrCreate looks up an
        /// existing run with this key.
        /// </summary>
        public static string GetCacheId(Guid guid)
        {
            return "ImportCSV_" + guid;
        }
    }
}
