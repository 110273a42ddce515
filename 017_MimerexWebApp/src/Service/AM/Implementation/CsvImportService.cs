/*
 * Runs CSV imports and checks of assets, reports their progress, stores uploaded files and builds
 * a sample CSV. RunCheck and RunImport set mode flags on the shared ImportCSVModel and hand it to
 * ExecuteImport. ExecuteImport turns the model's settings into an ImportCsvSettings task, runs
 * ImportCsv.Run, copies back the record id and caches the model for a day under its import GUID.
 * GetImportProgress answers a foreground check from the in-memory reporter and everything else
 * from the import record in the database.
 */
using Mimerex.API.AM;
using Mimerex.API.AM.Model.CsvImport;
using Mimerex.API.AM.Repository;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.ImportCSV;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Mimerex.API.Common;
using static Mimerex.WebApp.Models.Database.tblDict;
using Import = Mimerex.WebApp.Models.Database.Import;

namespace Mimerex.WebApp.Service.AM.Implementation
{
    /// <summary>
    /// Implementation of ICsvImportService
    /// </summary>
    public class CsvImportService : ICsvImportService
    {
        /// <summary>
        /// Key under which SaveSettingsToProfile stores the current person's import settings as
        /// JSON.
        /// </summary>
        private const string profileValueName = "Software\\RALLAREX\\MIMEREX Asset Management\\WebApp\\LastImportCSVSettings";

        private readonly IImportRepository importRepository;

        /// <summary>
        /// Initializes a new instance of CsvImportService
        /// </summary>
        /// <param name="importRepository">Repository injected by DI</param>
        public CsvImportService(IImportRepository importRepository)
        {
            this.importRepository = importRepository;
        }

        /// <summary>
        /// Main method for starting import of assets
        /// </summary>
        /// <param name="model">ImportCSVModel</param>
        public void RunImport(ImportCSVModel model)
        {
            // An import skips the check pass and writes to the database, because ImportToDb
            // becomes true. RunsInBackground starts true, and ExecuteImport resets it to false if
            // the task did not run in the background.
            model.SkipCheck = true;
            model.OnlyCheckImport = false;
            model.RunsInBackground = true;
            model.ImportAction = ImportAction.Import;
            ExecuteImport(model);
        }

        /// <summary>
        /// Main method for starting check of assets
        /// </summary>
        /// <param name="model">ImportCSVModel</param>
        public void RunCheck(ImportCSVModel model)
        {
            // A check only validates: OnlyCheckImport makes ImportToDb false. RunsInBackground is
            // not set here, so it keeps the model's current value unless ExecuteImport clears it.
            model.SkipCheck = false;
            model.OnlyCheckImport = true;
            model.ImportAction = ImportAction.Check;
            // Settings are saved to the profile before the check runs, so they are stored even if
            // the check throws.
            SaveSettingsToProfile(model.importSettings);
            ExecuteImport(model);
        }

        /// <summary>
        /// Upload CSV file
        /// </summary>
        /// <param name="importFile">CSV file</param>
        /// <returns>ID of import file</returns>
        public Guid UploadFile(IFormFile importFile)
        {
            // The new GUID is the handle to the stored file; the file itself goes to the temporary
            // documents store resolved from the DI container, not to the import repository.
            Guid recordId = Guid.NewGuid();
            var documentService = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
            documentService.Add(recordId, new tDocument(importFile), importFile.OpenReadStream());
            return recordId;
        }

        private void ExecuteImport(ImportCSVModel model)
        {
            var writer = new FormattedTextWriterWebApp();
            var progressReporter = new ImportCsvProgress
            {
                TextWriter = writer
            };

            // Attaching the reporter to the model lets GetImportProgress return it directly for a
            // check that ran in the foreground.
            model.importProgress = progressReporter;

            var importSettings = model.importSettings;
            // A missing or zero ClassId gives no object kind; otherwise the class name is looked
            // up, and a class that is not found also yields null through ?.
            string importObject = importSettings.ClassId.GetValueOrDefault() != 0 ? (GetClassById(importSettings.ClassId.Value)?.txtClass) : null;
            // SkipErrors is always true, a ParentObjectId of 0 becomes null so that 0 and no
            // parent mean the same, and the importing person is the current user.
            var task = new ImportCsvSettings
            {
                InputFileStream = importSettings.CsvFile.GetStream(),
                Settings = new ImportCsvSettingsInternal
                {
                    RecordId = model.RecordId,
                    Action = model.ImportAction,
                    Origin = ImportOrigin.WebApp,
                    ProgressReporter = progressReporter,
                    ImportToDb = !model.OnlyCheckImport,
                    ImportObjectKind = importObject,
                    SkipErrors = true,
                    SkipCheck = model.SkipCheck,
                    IncludeScrapped = importSettings.IncludeScrapped,
                    ImportedObjectsParentId = importSettings.ParentObjectId == 0 ? null : importSettings.ParentObjectId,
                    ImportedByPersonId = PersonPrincipal.CurrentPersonId,
                    Separator = importSettings.Separator,
                    TicketId = importSettings.TicketId,
                    DateTimeFormat = importSettings.DateTimeFormat,
                    CopyRelations = importSettings.CopyRelations,
                    CopyRelationsFromId = importSettings.CopyRelationsFromId
                }
            };
            // KeyFields is split on commas exactly as written, so "Name,Serial" becomes two key
            // fields; when it is null, keyFields is left unset.
            if (importSettings.KeyFields != null)
            {
                task.Settings.keyFields = importSettings.KeyFields.Split(',');
            }

            ImportCsv.Run(task);

            // Run can set the record id on the settings; copying it back lets GetImportProgress
            // find the database import record later.
            model.RecordId = task.Settings.RecordId;

            // The model is stored under a key derived from the import GUID for one day.
            CacheUtil.UpdateOrCreateItem(ImportCSVModel.GetCacheId(importSettings.ImportGuid), model, TimeSpan.FromDays(1), default);

            // When the task reports it did not run in the background, RunsInBackground is cleared,
            // and a check-only run gets CheckFinished set so progress polling sees it as done.
            if (!task.Settings.RunInBackground)
            {
                model.RunsInBackground = false;

                if (model.OnlyCheckImport)
                {
                    model.importProgress.CheckFinished = true;
                }
            }
        }

        /// <summary>
        /// Copies the database import record field by field into the web app's Import model;
        /// CreatedObjectId is not among the copied fields.
        /// </summary>
        public Import Get(int id)
        {
            API.Common.Model.Database.Import dbImport = importRepository.Get(id);

            return new Import
            {
                Id = dbImport.Id,
                ValidationFinished = dbImport.ValidationFinished,
                CreatedAmount = dbImport.CreatedAmount,
                ImportFinished = dbImport.ImportFinished,
                PersonId = dbImport.PersonId,
                Printout = dbImport.Printout,
                Progress = dbImport.Progress,
                UpdatedAmount = dbImport.UpdatedAmount,
                Source = dbImport.Source,
                StartedDate = dbImport.StartedDate,
                Error = dbImport.Error,
                JobId = dbImport.JobId
            };
        }

        public ImportCsvProgress GetImportProgress(ImportCSVModel import)
        {
            // Only a check that ran in the foreground is answered from memory; imports and
            // background checks are read from the database by RecordId.
            if (import.ImportAction == ImportAction.Check && !import.RunsInBackground)
            {
                return import.importProgress;
            }

            API.Common.Model.Database.Import dbImport = importRepository.Get(import.RecordId);

            var writer = new FormattedTextWriterWebApp();
            // The stored printout text is written into a fresh writer, so the result exposes it
            // the same way as a live reporter.
            writer.textWriter.Write(dbImport.Printout);

            return new ImportCsvProgress
            {
                CheckFinished = dbImport.ValidationFinished,
                ImportFinished = dbImport.ImportFinished,
                Error = dbImport.Error,
                Percentage = dbImport.Progress,
                CreatedAmount = dbImport.CreatedAmount,
                UpdatedAmount = dbImport.UpdatedAmount,
                TextWriter = writer,
                CreatedObjectId = dbImport.CreatedObjectId
            };
        }

        public void SaveSettingsToProfile(SetUpImportModel model)
        {
            // Stored per current person under profileValueName through InsertOrUpdate.
            ProfileValue.InsertOrUpdate(PersonPrincipal.CurrentPersonId, profileValueName, JsonConvert.SerializeObject(model));
        }

        public MemoryStream GenerateSampleCsv()
        {
            var cultureInfoCurrentUser = new CultureInfo(PersonPrincipal.CurrentPerson.LocaleId());
            // Header and sample texts are looked up in the database locale's culture rather than
            // in the user's culture.
            var cultureInfoBackend = new CultureInfo(Locale.GetDatabaseLocaleId());

            var setUpImportModel = SetUpImportModel.LoadLastUsedSettingsFromProfile();
            // The separator comes from the last used profile settings, then from the
            // ImportCSVColumnSeparator property, and is ";" when the result is empty or
            // whitespace.
            string seperator = setUpImportModel?.Separator ?? DbProperty.ImportCSVColumnSeparator;
            if (string.IsNullOrWhiteSpace(seperator))
            {
                seperator = ";";
            }

            List<string> headerRow = new()
            {
                GetSpecificResourceLocalization("Class", cultureInfoBackend),
                GetSpecificResourceLocalization("Model", cultureInfoBackend),
                GetSpecificResourceLocalization("Manufacturer", cultureInfoBackend),
                GetSpecificResourceLocalization("TechnicalInspectionValidUntil", cultureInfoBackend),
                GetSpecificResourceLocalization("PurchaseDate", cultureInfoBackend),
                GetSpecificResourceLocalization("Color", cultureInfoBackend),
                GetSpecificResourceLocalization("Vendor", cultureInfoBackend),
                GetSpecificResourceLocalization("LicensePlateNumber", cultureInfoBackend),
            };

            // The dates are formatted with ToString("d"), which uses the current thread culture's
            // short date pattern, unlike the text cells.
            List<string> row1 = new()
            {
                GetSpecificResourceLocalization("Car", cultureInfoBackend),
                GetSpecificResourceLocalization("SampleCsvModel1", cultureInfoBackend),
                GetSpecificResourceLocalization("SampleCsvManufacturer1", cultureInfoBackend),
                new DateTime(2026, 5, 7).ToString("d"),
                new DateTime(2021, 8, 6).ToString("d"),
                GetSpecificResourceLocalization("White", cultureInfoBackend),
                GetSpecificResourceLocalization("Contoso", cultureInfoBackend),
                GetSpecificResourceLocalization("SampleCsvLicensePlate1", cultureInfoBackend),
            };

            List<string> row2 = new()
            {
                GetSpecificResourceLocalization("Car", cultureInfoBackend),
                GetSpecificResourceLocalization("SampleCsvModel2", cultureInfoBackend),
                GetSpecificResourceLocalization("SampleCsvManufacturer2", cultureInfoBackend),
                new DateTime(2027, 6, 10).ToString("d"),
                new DateTime(2020, 6, 5).ToString("d"),
                GetSpecificResourceLocalization("Black", cultureInfoBackend),
                GetSpecificResourceLocalization("Contoso", cultureInfoBackend),
                GetSpecificResourceLocalization("SampleCsvLicensePlate2", cultureInfoBackend),
            };

            List<string> row3 = new()
            {
                GetSpecificResourceLocalization("Car", cultureInfoBackend),
                GetSpecificResourceLocalization("SampleCsvModel3", cultureInfoBackend),
                GetSpecificResourceLocalization("SampleCsvManufacturer3", cultureInfoBackend),
                new DateTime(2027, 5, 2).ToString("d"),
                new DateTime(2022, 11, 12).ToString("d"),
                GetSpecificResourceLocalization("Red", cultureInfoBackend),
                GetSpecificResourceLocalization("Contoso", cultureInfoBackend),
                GetSpecificResourceLocalization("SampleCsvLicensePlate3", cultureInfoBackend),
            };

            var sb = new StringBuilder();
            sb.AppendLine(string.Join(seperator, headerRow));
            sb.AppendLine(string.Join(seperator, row1));
            sb.AppendLine(string.Join(seperator, row2));
            sb.AppendLine(string.Join(seperator, row3));

            var memoryStream = new MemoryStream();

            // The writer emits a UTF-8 byte order mark. Because of leaveOpen, disposing the writer
            // flushes the text into the stream but leaves the stream usable.
            using (var streamWriter = new StreamWriter(memoryStream,
                new UTF8Encoding(encoderShouldEmitUTF8Identifier: true),
                1024,
                leaveOpen: true))
            {
                streamWriter.Write(sb.ToString());
            }            

            // Rewound so the caller reads from the start; the caller owns the stream and must
            // dispose it.
            memoryStream.Position = 0;

            return memoryStream;
        }

        private static string GetSpecificResourceLocalization(string key, CultureInfo cultureInfo)
        {
            // ResourceManager falls back through parent cultures to the neutral resources and
            // returns null if the key exists in none of them.
            return Localization.ResourceManager.GetString(key, cultureInfo);
        }
    }
}
