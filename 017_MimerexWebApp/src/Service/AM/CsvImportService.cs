/*
 * Drives CSV imports from the web app. It stores uploaded files in a temporary document store
 * under a new Guid, runs either a check pass or a real import through ImportCsv.Run, and reports
 * progress. RunCheck and RunImport set the model's mode flags and share ExecuteImport, which
 * builds the import settings, runs the engine, copies back the record id and caches the model for
 * a day under its import Guid. GetImportProgress then reads either the in-memory progress of a
 * foreground check or the stored import record. The service also saves the person's last import
 * settings as JSON and builds a localized sample CSV.
 */
using Mimerex.API.AM;
using Mimerex.API.AM.Model.CsvImport;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.ImportCSV;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Mimerex.WebApp.Service.AM
{
    public class CsvImportService : ICsvImportService

    {
        /// <summary>
        /// Per-person profile key under which SaveSettingsToProfile stores the serialized import
        /// settings.
        /// </summary>
        private const string profileValueName = @"Software\RALLAREX\MIMEREX Asset Management\WebApp\LastImportCSVSettings";
        private readonly IImportRepository importRepository;

        public CsvImportService(IImportRepository importRepository)
        {
            this.importRepository = importRepository;
        }

        /// <summary>
        /// A real import skips the check stage and writes to the database. It is marked as running
        /// in the background up front; ExecuteImport clears that flag afterwards if the engine ran
        /// it synchronously.
        /// </summary>
        public void RunImport(ImportCSVModel model)
        {
            model.SkipCheck = true;
            model.OnlyCheckImport = false;
            model.RunsInBackground = true;
            model.ImportAction = ImportAction.Import;

            ExecuteImport(model);
        }

        /// <summary>
        /// A check pass validates without writing, because ImportToDb becomes false. It saves the
        /// chosen settings to the profile before running. RunsInBackground is not set here, so it
        /// keeps the model's incoming value.
        /// </summary>
        public void RunCheck(ImportCSVModel model)
        {
            model.SkipCheck = false;
            model.OnlyCheckImport = true;
            model.ImportAction = ImportAction.Check;

            this.SaveSettingsToProfile(model.importSettings);

            ExecuteImport(model);
        }


        /// <summary>
        /// The Guid is created here and returned so later requests can refer to the stored file.
        /// The upload's read stream is handed to the store at upload time.
        /// </summary>
        public Guid UploadFile(IFormFile importFile)
        {
            Guid documentGuid = Guid.NewGuid();
            ITemporaryDocumentsStore temporaryDocumentsStore = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
            temporaryDocumentsStore.Add(documentGuid, new tDocument(importFile), importFile.OpenReadStream());
            return documentGuid;
        }

        public void SaveSettingsToProfile(SetUpImportModel model)
        {
            ProfileValue.InsertOrUpdate(PersonPrincipal.CurrentPersonId, profileValueName, JsonConvert.SerializeObject(model));
        }

        private void ExecuteImport(ImportCSVModel model)
        {
            // A fresh progress object is attached to the model. GetImportProgress returns this
            // same instance for a foreground check.
            FormattedTextWriterWebApp textWriter = new FormattedTextWriterWebApp();
            ImportCsvProgress progress = new ImportCsvProgress { TextWriter = textWriter };
            model.importProgress = progress;

            string importObjectKind = null;
            // A ClassId of null or 0 means no class was chosen, and ImportObjectKind stays null.
            // An id with no matching class also yields null through the null-conditional.
            if (model.importSettings.ClassId != null && model.importSettings.ClassId != 0)
            {
                importObjectKind = Models.Database.tblDict.GetClassById(model.importSettings.ClassId.Value)?.txtClass;
            }

            ImportCsvSettings importCsvSettings = new ImportCsvSettings()
            {
                InputFileStream = model.importSettings.CsvFile.GetStream()
            };

            // A ParentObjectId of 0 becomes null, meaning no parent: 0 gives null, while 42 gives
            // 42. SkipErrors is fixed to true for imports started here.
            importCsvSettings.Settings = new ImportCsvSettingsInternal
            {
                RecordId = model.RecordId,
                Action = model.ImportAction,
                Origin = ImportOrigin.WebApp,
                ProgressReporter = progress,
                ImportToDb = !model.OnlyCheckImport,
                ImportObjectKind = importObjectKind,
                ImportedObjectsParentId = model.importSettings.ParentObjectId == 0 ? (int?)null : model.importSettings.ParentObjectId,
                ImportedByPersonId = PersonPrincipal.CurrentPersonId,
                SkipErrors = true,
                Separator = model.importSettings.Separator,
                SkipCheck = model.SkipCheck,
                IncludeScrapped = model.importSettings.IncludeScrapped,
                DateTimeFormat = model.importSettings.DateTimeFormat,
                TicketId = model.importSettings.TicketId,
                CopyRelations = model.importSettings.CopyRelations,
                CopyRelationsFromId = model.importSettings.CopyRelationsFromId
            };

            // KeyFields is split on commas only, without trimming; "Name,Serial" becomes the two
            // key fields "Name" and "Serial".
            if (model.importSettings.KeyFields != null)
            {
                importCsvSettings.Settings.keyFields = model.importSettings.KeyFields.Split(',');
            }

            // After the run, the engine's outcome is read back from Settings: the record id and
            // whether it ran in the background.
            ImportCsv.Run(importCsvSettings);

            // Copied back so GetImportProgress can load the stored import record for background
            // runs.
            model.RecordId = importCsvSettings.Settings.RecordId;

            // Cached for one day under a key derived from the import Guid, so later progress
            // requests can find the model by that Guid.
            Mimerex.API.Utils.CacheUtil.UpdateOrCreateItem(ImportCSVModel.GetCacheId(model.importSettings.ImportGuid), model, TimeSpan.FromDays(1), Mimerex.API.Utils.CacheUtil.SpecialCacheFlags.None);

            // When the engine ran synchronously, the model is corrected to not running in the
            // background. A check-only run is also marked finished, since it has already completed
            // within this call.
            if (!importCsvSettings.Settings.RunInBackground)
            {
                model.RunsInBackground = false;
                if (model.OnlyCheckImport)
                {
                    model.importProgress.CheckFinished = true;
                }
            }
        }

        /// <summary>
        /// Maps the repository record field by field into an Import; CreatedObjectId is not among
        /// the copied fields.
        /// </summary>
        public Import Get(int id)
        {
            var queryImportTask = this.importRepository.Get(id);
            return new Import()
            {
                Id = queryImportTask.Id,
                ValidationFinished = queryImportTask.ValidationFinished,
                CreatedAmount = queryImportTask.CreatedAmount,
                ImportFinished = queryImportTask.ImportFinished,
                PersonId = queryImportTask.PersonId,
                Printout = queryImportTask.Printout,
                Progress = queryImportTask.Progress,
                UpdatedAmount = queryImportTask.UpdatedAmount,
                Source = queryImportTask.Source,
                StartedDate = queryImportTask.StartedDate,
                Error = queryImportTask.Error,
                JobId = queryImportTask.JobId
            };
        }

        public ImportCsvProgress GetImportProgress(Models.ImportCSV.ImportCSVModel import)
        {
            // Only a foreground check keeps its progress in memory. Real imports and checks that
            // went to the background rebuild their progress from the stored record, looked up by
            // RecordId.
            if (import.ImportAction == ImportAction.Check && !import.RunsInBackground)
            {
                return import.importProgress;
            }
            else
            {
                var dbImport = this.importRepository.Get(import.RecordId);

                FormattedTextWriterWebApp textWriter = new FormattedTextWriterWebApp();
                // The stored printout is written into a new writer, so the returned progress
                // carries the log in the same form as the in-memory path.
                textWriter.textWriter.Write(dbImport.Printout);

                // A missing CreatedObjectId is reported as 0.
                return new ImportCsvProgress()
                {
                    CheckFinished = dbImport.ValidationFinished,
                    ImportFinished = dbImport.ImportFinished,
                    Error = dbImport.Error,
                    Percentage = dbImport.Progress,
                    CreatedAmount = dbImport.CreatedAmount,
                    UpdatedAmount = dbImport.UpdatedAmount,
                    TextWriter = textWriter,
                    CreatedObjectId = dbImport.CreatedObjectId ?? 0
                };
            }
        }

        public MemoryStream GenerateSampleCsv()
        {
            // Header and sample texts are looked up in the database locale's culture. Dates use
            // ToString("d"), the short date pattern of the current thread culture.
            CultureInfo importTargetCultureInfo = new CultureInfo(PersonPrincipal.CurrentPerson.LocaleId());
            CultureInfo databaseCultureInfo = new CultureInfo(Locale.GetDatabaseLocaleId());

            SetUpImportModel lastUsedSettings = SetUpImportModel.LoadLastUsedSettingsFromProfile();

            // An empty separator in the saved settings is not replaced by the configured one,
            // because ?? only skips null; it falls straight through to ";". With no saved settings
            // and a blank configured value, the result is also ";".
            string separator = lastUsedSettings?.Separator ?? DbProperty.ImportCSVColumnSeparator;
            if (string.IsNullOrWhiteSpace(separator))
            {
                separator = ";";
            }

            // The three sample rows below must keep the same eight-column order as this header.
            var headerRow = new System.Collections.Generic.List<string>
            {
                GetSpecificResourceLocalization("Class", databaseCultureInfo),
                GetSpecificResourceLocalization("Model", databaseCultureInfo),
                GetSpecificResourceLocalization("Manufacturer", databaseCultureInfo),
                GetSpecificResourceLocalization("TechnicalInspectionValidUntil", databaseCultureInfo),
                GetSpecificResourceLocalization("PurchaseDate", databaseCultureInfo),
                GetSpecificResourceLocalization("Color", databaseCultureInfo),
                GetSpecificResourceLocalization("Vendor", databaseCultureInfo),
                GetSpecificResourceLocalization("LicensePlateNumber", databaseCultureInfo)
            };

            var sampleRow1 = new System.Collections.Generic.List<string>
            {
                GetSpecificResourceLocalization("Car", databaseCultureInfo),
                GetSpecificResourceLocalization("SampleCsvModel1", databaseCultureInfo),
                GetSpecificResourceLocalization("SampleCsvManufacturer1", databaseCultureInfo),
                new DateTime(2026, 05, 07).ToString("d"),
                new DateTime(2021, 08, 06).ToString("d"),
                GetSpecificResourceLocalization("White", databaseCultureInfo),
                GetSpecificResourceLocalization("Contoso", databaseCultureInfo),
                GetSpecificResourceLocalization("SampleCsvLicensePlate1", databaseCultureInfo)
            };

            var sampleRow2 = new System.Collections.Generic.List<string>
            {
                GetSpecificResourceLocalization("Car", databaseCultureInfo),
                GetSpecificResourceLocalization("SampleCsvModel2", databaseCultureInfo),
                GetSpecificResourceLocalization("SampleCsvManufacturer2", databaseCultureInfo),
                new DateTime(2027, 06, 10).ToString("d"),
                new DateTime(2020, 06, 05).ToString("d"),
                GetSpecificResourceLocalization("Black", databaseCultureInfo),
                GetSpecificResourceLocalization("Contoso", databaseCultureInfo),
                GetSpecificResourceLocalization("SampleCsvLicensePlate2", databaseCultureInfo)
            };

            var sampleRow3 = new System.Collections.Generic.List<string>
            {
                GetSpecificResourceLocalization("Car", databaseCultureInfo),
                GetSpecificResourceLocalization("SampleCsvModel3", databaseCultureInfo),
                GetSpecificResourceLocalization("SampleCsvManufacturer3", databaseCultureInfo),
                new DateTime(2027, 05, 02).ToString("d"),
                new DateTime(2022, 11, 12).ToString("d"),
                GetSpecificResourceLocalization("Red", databaseCultureInfo),
                GetSpecificResourceLocalization("Contoso", databaseCultureInfo),
                GetSpecificResourceLocalization("SampleCsvLicensePlate3", databaseCultureInfo)
            };

            // AppendLine ends each row with Environment.NewLine.
            StringBuilder csvContent = new StringBuilder();
            
            csvContent.AppendLine(string.Join(separator, headerRow));
            csvContent.AppendLine(string.Join(separator, sampleRow1));
            csvContent.AppendLine(string.Join(separator, sampleRow2));
            csvContent.AppendLine(string.Join(separator, sampleRow3));

            MemoryStream memoryStream = new MemoryStream();
            // Writes UTF-8 with a byte order mark. leaveOpen keeps the memory stream usable after
            // the writer is disposed, and disposing the writer flushes the text into it.
            using (StreamWriter writer = new StreamWriter(memoryStream, new UTF8Encoding(true), 1024, leaveOpen: true))
            {
                writer.Write(csvContent.ToString());
            }

            // Rewound so the caller reads from the start; the caller is left to dispose the
            // stream.
            memoryStream.Position = 0;
            return memoryStream;
        }

        /// <summary>
        /// ResourceManager.GetString returns null when the key is absent along the culture's
        /// fallback chain, and string.Join writes a null as an empty cell.
        /// </summary>
        private static string GetSpecificResourceLocalization(string key, CultureInfo cultureInfo)
        {
            return Resources.Localization.ResourceManager.GetString(key, cultureInfo);
        }
    }
}
