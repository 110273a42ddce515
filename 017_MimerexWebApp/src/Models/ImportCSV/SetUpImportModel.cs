/*
 * Holds a person's CSV import setup (key fields, separator, class, date format, parent object and
 * copy options) and ties it to an uploaded file kept in the temporary documents store under
 * ImportGuid. GetOrCreate reuses the settings of a cached ImportCSVModel, or else starts from the
 * person's last saved settings or from defaults. It then reads the file's column list so that
 * KeyFields can be checked against it. The file is excluded from JSON and is reloaded from the
 * store by Guid when needed, so a deserialized instance can still reach it. SaveSettingsToProfile
 * and LoadLastUsedSettingsFromProfile round-trip the settings through a per-person profile value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mimerex.WebApp.Models.Common;
using Mimerex.API.AM.Model.CsvImport;
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Service.Common.Interfaces;
using Newtonsoft.Json;
using Mimerex.API.Utils;



namespace Mimerex.WebApp.Models.ImportCSV
{
    public class SetUpImportModel
    {
        /// <summary>
        /// Profile value name under which SaveSettingsToProfile writes this model as JSON and
        /// LoadLastUsedSettingsFromProfile reads it back, per current person.
        /// </summary>
        private const string profileValueName = @"Software\RALLAREX\MIMEREX Asset Management\WebApp\LastImportCSVSettings";

        private Guid importGuid;
        private StreamedDocument csvFile;
        private string separator = DbProperty.ImportCSVColumnSeparator;
        private bool requireObjectClass = false;

        private string keyFields;

        private IEnumerable<string> availableKeyFields;

        private int? classId = 0;
        private bool includeScrapped = false;
        private string dateTimeFormat;
        private int? parentObjectId;
        private int recordId;

        public SetUpImportModel()
        {
        }

        public Guid ImportGuid { get => importGuid; set => importGuid = value; }
        
        [JsonIgnore]
        public StreamedDocument CsvFile
        {
            // The file is JsonIgnore'd, so after deserialization the field is null; it is reloaded
            // lazily once a Guid is known, and null is returned while ImportGuid is still empty.
            get
            {
                if (csvFile == null && importGuid != Guid.Empty)
                {
                    LoadImportFile();
                }
                return csvFile;
            }
            set => csvFile = value;
        }

        [JsonIgnore]
        public string CsvFileName => Path.GetFileName(CsvFile.sDocument);
        [JsonIgnore]
        public bool RequireObjectClass { get => requireObjectClass; set => requireObjectClass = value; }
        public string KeyFields { get
            {
                // Defaults to the "nodeid" column when no key is chosen and the file has one; the
                // backing field is left empty, so RemoveUnavailableKeyFields, which reads the
                // field, still sees no selection.
                if (string.IsNullOrEmpty(keyFields) && (availableKeyFields != null && availableKeyFields.Contains("nodeid")))
                {
                    return "nodeid";
                } 
                return keyFields;
            }
            set
            {
                keyFields = value;
            }
        }

        /// <summary>
        /// Do not serialize type IEnumerable as array of strings, serialize as array of objects
        /// </summary>
        [JsonIgnore]
        public string AvailableKeyFieldsJson => JsonConvert.SerializeObject(AvailableKeyFields.Select(f => new { name = f }));

        /// <summary>
        /// Not serialized, so it is rebuilt from the file's columns in GetOrCreate rather than
        /// restored from the profile.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<string>? AvailableKeyFields
        {
            get => availableKeyFields;
            set
            {
                availableKeyFields = value;
            }
        }
        public int? ClassId { get => classId; set => classId = value; }
        public bool IncludeScrapped { get => includeScrapped; set => includeScrapped = value; }
        public string DateTimeFormat { get => dateTimeFormat; set => dateTimeFormat = value; }
        public string Separator { get => separator; set => separator = value; }
        public int RecordId { get => recordId; set => recordId = value; }
        public int? ParentObjectId { get => parentObjectId; set => parentObjectId = value; }
        public int? TicketId { get; set; }
        public bool CopyRelations { get; set; }
        public int? CopyRelationsFromId { get; set; }

        //deserialize JSON, load file, init AvailableKeyFields, verify AvailableKeyFields with KeyFields
        public static SetUpImportModel GetOrCreate(Guid guid, int? parentObjectId, string separator, int? ticketId = null)
        {
            // Both branches below end with a model bound to a file, so the column scan after them
            // can open CsvFile's stream.
            SetUpImportModel model = null;

            ImportCSVModel tmp;
            // A cached run keeps its file, Guid, parent and ticket; only the separator and column
            // info below are refreshed.
            if (CacheUtil.TryGetFromCache(ImportCSVModel.GetCacheId(guid), out tmp))
            {
                model = tmp.importSettings;
            }
            else
            {
                var store = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
                var documentsDictionary = store.GetFiles(guid);
                // Saved settings carry over options such as key fields and class, but the file,
                // Guid, ticket and parent are overwritten just below for the new upload.
                SetUpImportModel lastUsedSettings = LoadLastUsedSettingsFromProfile();
                if (lastUsedSettings != null)
                {
                    model = lastUsedSettings;
                }
                else
                {
                    model = new SetUpImportModel();
                    model.Separator = DbProperty.ImportCSVColumnSeparator;
                }

                if (ticketId != null)
                {
                    model.TicketId = ticketId.Value;
                }
                else
                {
                    model.TicketId = null;
                }

                // First() throws InvalidOperationException if the store returns no files for this
                // Guid.
                model.CsvFile = documentsDictionary.First().Value; //just one file can be uploaded
                model.ImportGuid = guid;
                model.ParentObjectId = parentObjectId;
            }

            // An explicit separator overrides the cached or saved one, and it is applied before
            // the columns are read, so the column list matches it.
            if (!string.IsNullOrEmpty(separator))
            {
                model.Separator = separator;
            }

            // A null class from old saved JSON is normalized to 0, the field's initial value.
            if (model.ClassId == null)
            {
                model.ClassId = 0;
            }

            // Reads only the column info of the file, with a throwaway progress reporter; the
            // result depends on Separator, so a wrong separator yields a wrong column list.
            var importColumnsModel = API.AM.ImportCsv.GetImportColumnsInfo(
                new ImportCsvSettings()
                {
                    InputFileStream = model.CsvFile.GetStream(),
                    Settings = new ImportCsvSettingsInternal()
                    {
                        Separator = model.Separator,
                        ProgressReporter = new ImportCsvProgress()
                    }
                }
            );
            model.AvailableKeyFields = importColumnsModel.ImportFileColumns;
            model.RequireObjectClass = importColumnsModel.RequireObjectClass;
            // Must run after AvailableKeyFields is set, since it checks the key fields against
            // that list.
            model.RemoveUnavailableKeyFields();

            return model;
        }

        /// <summary>
        /// Import file could deserialized after cache reset
        /// </summary>
        public void LoadImportFile()
        {
            // Same store lookup as GetOrCreate; First() throws if no file is stored under
            // ImportGuid.
            var store = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
            var documentsDictionary = store.GetFiles(ImportGuid);
            this.csvFile = documentsDictionary.First().Value; //just one file can be uploaded
        }

        public void SaveSettingsToProfile()
        {
            // Json.NET writes public members not marked JsonIgnore; KeyFields is read through its
            // getter, so a defaulted "nodeid" is saved as if it had been chosen.
            API.Common.Model.Database.ProfileValue.InsertOrUpdate(PersonPrincipal.CurrentPersonId, profileValueName, JsonConvert.SerializeObject(this));
        }

        /// <summary>
        /// Returns null when the person has no saved value or it is empty, and GetOrCreate then
        /// builds a default model.
        /// </summary>
        public static SetUpImportModel LoadLastUsedSettingsFromProfile()
        {
            var stringJsonSettings = API.Common.Model.Database.ProfileValue.Get(PersonPrincipal.CurrentPersonId, profileValueName)?.StringValue;

            if (string.IsNullOrEmpty(stringJsonSettings))
            {
                return null;
            }

            SetUpImportModel model = JsonConvert.DeserializeObject<SetUpImportModel>(stringJsonSettings);
            // Record id and relation-copy options belong to a single import and are cleared so
            // they do not leak into the next one.
            model.recordId = 0; //LAST DESERIALIZED RECORD ID NOT USED for normal import
            model.CopyRelations = false;
            model.CopyRelationsFromId = null;

            return model;
        }

        /// <summary>
        /// Treats keyFields as a comma-separated list and clears the whole selection if any entry
        /// is not a file column, e.g. "code,name" with columns {code, serial} becomes null. Entries
        /// are compared exactly as split, without trimming.
        /// </summary>
        public void RemoveUnavailableKeyFields()
        {
            if (string.IsNullOrEmpty(this.keyFields))
            {
                return;
            }
            string[] keyFields = this.keyFields.Split(',');
            foreach (var keyField in keyFields)
            {
                if (!AvailableKeyFields.Contains(keyField))
                {
                    this.keyFields = null;
                    return;
                }
            }
        }
    }
}
