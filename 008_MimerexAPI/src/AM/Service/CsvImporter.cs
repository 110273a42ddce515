/*
 * Imports asset objects from a CSV file into the object database, either inline or as a Hangfire
 * background job. Run stores the uploaded file in an import record and picks the execution path,
 * and RunImport is the shared pipeline. In that pipeline the stored bytes are read into a
 * DataTable, the class and software-profile columns are located, and CheckImport validates keys,
 * property columns, value formats and uniqueness. CheckImport also resolves class ids and fills
 * the lookup maps on CsvDataWrapper. Import must run after the check because it reads those maps.
 * It creates or updates one object per row and commits every 50 rows, and all messages go to the
 * progress reporter's text writer or its output buffer.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.AM.Model;
using Mimerex.Context.DB;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.AM.Model.ObjectClass;
using static Mimerex.API.AM.Model.Kind;
using Mimerex.API.Resources;
using System.Data;
using Mimerex.API.Common.Repository.Interfaces;
using Hangfire;
using static Mimerex.API.AM.Model.CsvImport.ImportCsvSettings;
using Mimerex.API.AM.Model.CsvImport;
using static Mimerex.API.AM.Model.CsvImport.ObjectPreview;
using Microsoft.Data.SqlClient;
using Mimerex.API.Common.Service.Interfaces;
using System.Runtime.InteropServices;
using System.Text;
using System.Globalization;
using Mimerex.API.Utils;

namespace Mimerex.API.AM.Service
{
    /// <summary>
    /// The CsvImporter class provides functionality for importing asset data from CSV files.
    /// </summary>
    public class CsvImporter : ICsvImporter
    {
        /// <summary>
        /// Collaborators injected through the constructor and never reassigned; the constructor's
        /// nodeRepository parameter is the one stored as objectRepository.
        /// </summary>
        private readonly IDbContext dbContext;
        private readonly IObjectRepository objectRepository;
        private readonly IObjectPropertyKindRepository objectPropertyKindRepository;
        private readonly IPropertyRepository propertyRepository;
        private readonly ISoftwareProfileRepository swProfileRepository;
        private readonly IObjectPropertyRepository objectPropertyRepository;
        private readonly IPersonRepository personRepository;
        private readonly IDictRepository dictRepository;
        private readonly IDbMaintenanceRepository dbMaintenanceRepository;
        private readonly IObjectService objectService;
        private readonly IObjectPropertyService objectPropertyService;
        private readonly IObjectClassRepository objectClassRepository;
        private readonly IImportRepository importRepository;
        private readonly IBackgroundJobService backgroundJobService;
        private readonly IObjectAsyncService objectAsyncService;
        private readonly IObjectRelationService objectRelationService;

        /// <summary>
        /// Header names recognised, ignoring case, as the object class column. CheckColumns rejects
        /// a file that has two such headers, and GetColumnsInfo leaves them out of the column list
        /// it returns.
        /// </summary>
        private readonly HashSet<string> ClassColumnAliases = new(StringComparer.OrdinalIgnoreCase) { "druh", "class", "type", "typ" };
        /// <summary>
        /// State for a single run, shared by every step from reading the CSV to writing the import
        /// record. Run and GetColumnsInfo create it in a using statement, and disposing it disposes
        /// the DataTable.
        /// </summary>
        public class CsvDataWrapper : IDisposable
        {
            /// <summary>
            /// InputRecTotal is set to the table's row count in Import. Processed grows only after
            /// a row's properties are saved. Skipped counts rows filtered by the class restriction,
            /// ambiguous or unknown key matches and uniqueness violations. Failed counts creation
            /// or save errors, plus one more when the import rolls back.
            /// </summary>
            public int InputRecTotal { get; set; }
            public int InputRecProcessed { get; set; }
            public int InputRecSkipped { get; set; }
            public int InputRecFailed { get; set; }
            public int ObjectsCreated { get; set; }
            public int ObjectsUpdated { get; set; }
            /// <summary>
            /// Snapshots of the created and updated counters taken at each 50-row commit. If a row
            /// fails later, the catch block restores them, so the statistics match what was
            /// committed. Example: failure at row 73 reports the counts reached at row 50.
            /// </summary>
            public int ObjectsCreatedLastIteration { get; set; }
            public int ObjectsUpdatedLastIteration { get; set; }
            public DataTable Table { get; set; } = new DataTable();
            /// <summary>
            /// Key column name mapped to its column index. Lookups ignore case, and CheckImport
            /// replaces the instance from the settings' key field list.
            /// </summary>
            public Dictionary<string, int> KeyFieldsDict { get; set; } = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Lower-cased column name mapped to its ColumnProperty. It stays null until
            /// CheckImport fills it, so Import and AddPropertiesToPreviews depend on the check
            /// having run.
            /// </summary>
            public Dictionary<string, ColumnProperty> PropertyDict { get; set; }
            /// <summary>
            /// User display name mapped to an occurrence count. It is seeded from existing user
            /// objects by MapUsersDictPrepare and extended with names built from user rows in the
            /// file, and the responsible-user check reads it.
            /// </summary>
            public Dictionary<string, int> MapUsers { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, UniqueField> UniqueFieldsDict { get; set; } = new Dictionary<string, UniqueField>();
            /// <summary>
            /// Responsible-person value mapped to whether a matching user was found. The second map
            /// keeps the DataTable index of the last row that used that value, for the error
            /// message.
            /// </summary>
            public Dictionary<string, bool> MapResponsibleUsers { get; set; } = new Dictionary<string, bool>();
            public Dictionary<string, int> MapResponsibleUsersToLine { get; set; } = new Dictionary<string, int>();
            /// <summary>
            /// Lower-cased software profile name mapped to its id. It is filled only when the file
            /// has a swprofile column, and names that are empty or have a zero id are not added.
            /// </summary>
            public Dictionary<string, int> MapSwProfileId { get; set; } = new Dictionary<string, int>();
            /// <summary>
            /// Lower-cased class name from the file mapped to its class id, ignoring case. Every
            /// class seen during the check starts at 0 and stays 0 if no template resolves it,
            /// which fails the check.
            /// </summary>
            public Dictionary<string, int> MapClassClassId { get; set; } = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// 1-based row number mapped to the node id matched during the check, where 0 means no
            /// match. Import and CreatePreviewObjects reuse positive ids instead of repeating the
            /// key lookup.
            /// </summary>
            public Dictionary<int, int> MapRowToNodeId { get; set; } = new Dictionary<int, int>();
            public Dictionary<int, bool> MapRowViolatesUniq { get; set; } = new Dictionary<int, bool>();
            /// <summary>
            /// Class id mapped to the class's computer flag. It is loaded at the start of Import
            /// and CreatePreviewObjects, and IsClassComputer indexes it directly.
            /// </summary>
            public Dictionary<int, bool> ClassComputerDict { get; set; }

            /// <summary>
            /// Column positions found by CheckColumns; -1 means the file has no such column.
            /// </summary>
            public int ClassColNum { get; set; } = -1;
            public int SwProfileColNum { get; set; } = -1;
            /// <summary>
            /// When true, WriteLine drops every message, including the coloured ones.
            /// </summary>
            public bool MuteOutput { get; set; }

            public ImportCsvSettingsInternal Settings { get; set; }

            public void Dispose()
            {
                Table.Dispose();
            }
        }


        public CsvImporter(
            IDbContext dbContext,
            IObjectRepository nodeRepository,
            IObjectPropertyKindRepository objectPropertyKindRepository,
            IPropertyRepository propertyRepository,
            ISoftwareProfileRepository swProfileRepository,
            IObjectPropertyRepository objectPropertyRepository,
            IPersonRepository personRepository,
            IDictRepository dictRepository,
            IDbMaintenanceRepository dbMaintenanceRepository,
            IObjectService objectService,
            IObjectPropertyService objectPropertyService,
            IObjectClassRepository objectClassRepository,
            IImportRepository importRepository,
            IBackgroundJobService backgroundJobService,
            IObjectAsyncService objectAsyncService,
            IObjectRelationService objectRelationService)
        {
            this.dbContext = dbContext;
            this.objectRepository = nodeRepository;
            this.objectPropertyKindRepository = objectPropertyKindRepository;
            this.propertyRepository = propertyRepository;
            this.swProfileRepository = swProfileRepository;
            this.objectPropertyRepository = objectPropertyRepository;
            this.personRepository = personRepository;
            this.dictRepository = dictRepository;
            this.dbMaintenanceRepository = dbMaintenanceRepository;
            this.objectService = objectService;
            this.objectPropertyService = objectPropertyService;
            this.objectClassRepository = objectClassRepository;
            this.importRepository = importRepository;
            this.backgroundJobService = backgroundJobService;
            this.objectAsyncService = objectAsyncService;
            this.objectRelationService = objectRelationService;
        }


        /// <summary>
        /// Chooses between running inline and enqueueing a job. Any origin other than WebApp runs
        /// inline. A WebApp check of at most 500 data rows also runs inline, for example 300 rows.
        /// A WebApp check of 800 rows, or any WebApp import, is enqueued. The method returns true
        /// on both paths, and the outcome is kept in the import record and the progress reporter.
        /// </summary>
        public bool Run(ImportCsvSettings settings)
        {
            using CsvDataWrapper data = new();
            // Only a null inner Settings reaches this ArgumentNullException; a null settings
            // argument fails earlier, on the member access.
            data.Settings = settings.Settings ?? throw new ArgumentNullException(nameof(settings));

            if (data.Settings.RecordId == 0)
            {
                // A RecordId of 0 means no import record exists yet. The new record holds the file
                // bytes, and ReadCsvToTable reads them later instead of the caller's stream.
                data.Settings.RecordId = CreateImportDbRecord(settings);
            }

            // CountCsvRows reads the input stream to its end, and the && short-circuit means it
            // runs only for WebApp checks. The inline path does not need the stream afterwards
            // because LoadData reads the stored record.
            if (data.Settings.Origin != ImportOrigin.WebApp || (data.Settings.Action == ImportAction.Check && CountCsvRows(settings.InputFileStream, settings.Settings.Separator) <= 500))
            {
                RunImport(data);
                // CheckFinished is set even when RunImport returned false, so callers look at the
                // reporter's Error flag and the import record for the result.
                data.Settings.ProgressReporter.CheckFinished = true;
                return true;
            }

            // RunInBackground must be set before the job is enqueued. It sends WriteLine output
            // into OutputBuffer, which UpdateImportRecordProgress persists for the web client to
            // read.
            data.Settings.RunInBackground = true;
            // Enqueue returns the Hangfire job id as a string, which is parsed to a long and
            // stored on the import record; long.Parse throws if the id is not numeric.
            data.Settings.HangfireJobIdentifier = backgroundJobService.BackgroundJobClient.Enqueue<ICsvImporter>(importer => importer.RunImport(data));
            importRepository.SetJobId(data.Settings.RecordId, long.Parse(data.Settings.HangfireJobIdentifier));

            return true;
        }

        /// <summary>
        /// Reads only the header and rows of the given stream to report the importable columns. The
        /// class and swprofile columns are excluded, and RequireObjectClass tells the caller that
        /// the file has no class column. Nothing is written to the database here.
        /// </summary>
        public CsvImportFileColumnsModel GetColumnsInfo(ImportCsvSettings settings)
        {
            using CsvDataWrapper data = new();
            data.Settings = settings.Settings ?? throw new ArgumentNullException(nameof(settings));

            ReadCsvToTable(data, settings.InputFileStream);
            CheckColumns(data);

            List<string> columns = new List<string>();
            foreach (DataColumn c in data.Table.Columns)
            {
                if (!IsClassColumnName(c.ColumnName) && !IsSwProfileColumnName(c.ColumnName))
                {
                    columns.Add(c.ColumnName);
                }
            }

            return new CsvImportFileColumnsModel
            {
                ImportFileColumns = columns,
                RequireObjectClass = data.ClassColNum == -1
            };
        }

        #region PRIVATE

        /// <summary>
        /// Buffers the whole upload into memory and saves it as the import record's Source. The
        /// stream is rewound to position 0 so that CountCsvRows can read it again from the start.
        /// The import is attributed to the importing person, or to the system person when none is
        /// given.
        /// </summary>
        private int CreateImportDbRecord(ImportCsvSettings settings)
        {
            using var ms = new MemoryStream();
            settings.InputFileStream.CopyTo(ms);
            settings.InputFileStream.Position = 0;

            var importRecord = new Import
            {
                PersonId = settings.Settings.ImportedByPersonId ?? personRepository.GetSystem().iPersonId,
                Source = ms.ToArray(),
                StartedDate = DateTime.UtcNow
            };

            return importRepository.Create(importRecord);
        }

        /// <summary>
        /// Fills data.Table from the stored record and locates the special columns. Failure is
        /// written to the import record as an error together with the messages produced so far,
        /// inside its own short transaction, and false stops RunImport.
        /// </summary>
        private bool LoadData(CsvDataWrapper data)
        {
            /* Load CSV file from db stream in memory */
            bool tableLoaded = ReadCsvToTable(data);

            if (!tableLoaded || !CheckColumns(data))
            {
                // This does not qualify as an import fail in terms of database record.
                // We want to notify the user what went wrong.

                using var connection = dbContext.GetScope();
                connection.BeginTransaction();
                UpdateImportRecordProgress(data);
                importRepository.SetError(data.Settings.RecordId, true);
                connection.CommitTransaction();

                return false;
            }

            return true;
        }
        /// <summary>
        /// Runs CheckImport and then persists its output and the check-finished state in a separate
        /// scope. The negated result is passed as the error flag.
        /// </summary>
        private bool ProcessImportCheck(CsvDataWrapper data)
        {
            bool result = CheckImport(data);

            using var connection = dbContext.GetScope();
            connection.BeginTransaction();
            UpdateImportRecordProgress(data);
            importRepository.SetCheckFinished(data.Settings.RecordId, !result);
            connection.CommitTransaction();

            return result;
        }

        /// <summary>
        /// The pipeline shared by inline runs and Hangfire jobs, which call it through
        /// ICsvImporter. The check always runs because Import depends on the maps it fills. With
        /// SkipCheck the check only runs silently, since MuteOutput hides its messages.
        /// </summary>
        public bool RunImport(CsvDataWrapper data)
        {
            /* Load CSV data */
            if (!LoadData(data))
                return false;

            /* Check CSV import */
            data.MuteOutput = data.Settings.SkipCheck;

            if (!ProcessImportCheck(data))
            {
                WriteRedLine(data, "Import check failed.");

                // A failed check continues to the import only when both SkipErrors and ImportToDb
                // are set; in every other case the run ends here with false.
                if (data.Settings.SkipErrors && data.Settings.ImportToDb)
                {
                    WriteLine(data, "Forcing import...");
                }
                else
                {
                    return false;
                }
            }
            else
            {
                WriteGreenLine(data, "Import check succeeded.\n");
                // A successful pure check stops here, before anything is written.
                if (data.Settings.Action == ImportAction.Check)
                    return true;
            }

            /* Process CSV import */
            data.MuteOutput = false;
            WriteLine(data, "Starting with import...");

            return Import(data);
        }

        /// <summary>
        /// Creates or updates one object per table row inside one scope whose transaction is
        /// committed and reopened every 50 rows. A failure therefore rolls back only the current
        /// batch, and earlier batches remain. After the loop it applies deferred user properties,
        /// copies relations and recalculates names. Then it commits and refreshes caches and
        /// required-property alerts for every object it touched.
        /// </summary>
        private bool Import(CsvDataWrapper data)
        {
            using var connection = dbContext.GetScope();
            connection.BeginTransaction();
            // Runs inside the new transaction, so the zeroed progress and the cleared output
            // buffer are persisted together with the first batch.
            ResetProgressBeforeImport(data);

            int row = 0; /* Current line number, used for error messages */

            try
            {

                data.ClassComputerDict = objectClassRepository.GetAll().ToDictionary(k => k.intClassId, k => k.bComputer);

                // Default parent for new objects when the settings give no positive
                // ImportedObjectsParentId.
                int importRootId = objectService.FindOrCreateImportedObjectsFolder(ImportedObjectsFolderType.ImportedObjects, Localization.ImportedObjectsFolderName);

                // Holds the negated result of IsInTemplatesSamplesOrPropCategories for an explicit
                // target folder and starts as true. It gates GeneratePropertyValuesFromIdSeq for
                // new objects, so with no target folder values are always generated.
                bool inTemplatesSamplesOrPropCategories = true;
                // Both object creation and property changes are attributed to this person, who
                // falls back to the system person like the import record.
                int propertiesImportUserId = data.Settings.ImportedByPersonId ?? personRepository.GetSystem().iPersonId;

                // newObjects holds only created ids and feeds relation copying, the stocking recap
                // and CreatedObjectId. currObjectParentIds holds every created or updated id for
                // the cache refresh and the alert recalculation after the commit.
                var newObjects = new List<int>();
                var currObjectParentIds = new List<int>();
                List<Property> deferredUserTypeProperties = new List<Property>();

                data.InputRecTotal = data.Table.Rows.Count;

                // One local timestamp passed to every Create call, so all objects of this run
                // share the same start time.
                DateTime? importStart = DateTime.Now;

                /* Iterate through records in the input file */
                foreach (DataRow r in data.Table.Rows)
                {
                    // Row numbers are 1-based and count every table row, including skipped ones.
                    // That keeps them aligned with the rowNum keys CheckImport stored in
                    // MapRowToNodeId and MapRowViolatesUniq.
                    row++;

                    /// Every 50 rows update database with progress.
                    if (row % 50 == 0)
                    {
                        // Example: at row 150 of 400, 150/400*100 = 37.5, and Math.Round with its
                        // default to-even rounding gives 38. At row 200 of 1000 the result is 20.
                        data.Settings.ProgressReporter.Percentage = (int)Math.Round((double)row / data.Table.Rows.Count * 100);
                        UpdateImportRecordProgress(data);

                        // Committing here makes the rows handled so far permanent even if a later
                        // row aborts the import.
                        connection.CommitTransaction();
                        connection.BeginTransaction();

                        data.ObjectsCreatedLastIteration = data.ObjectsCreated;
                        data.ObjectsUpdatedLastIteration = data.ObjectsUpdated;
                    }

                    // existingNodeId uses 0 for create, -1 for skip and a positive value for
                    // update. tempNodeId receives the report-set folder id for computer classes
                    // and is passed to IdSeq value generation.
                    int existingNodeId = 0;
                    int tempNodeId = 0;
                    int objectClassId = 0;

                    // Read object type and skip iteration if it does not match the restriction passed as parameter:
                    string? objClassFromRow = string.Empty;
                    // With a class restriction and a class column, rows of any other class,
                    // compared after lower-casing, are skipped and counted. Without a class column
                    // every row takes the restricted class.
                    if (data.Settings.ImportObjectKind != null)
                    {
                        if (data.ClassColNum != -1)
                        {
                            if (data.Settings.ImportObjectKind.ToLower() != ((string)r[data.ClassColNum]).ToLower())
                            {
                                // continue if kind in the input file != the target
                                data.InputRecSkipped++;
                                continue;
                            }
                        }
                        objClassFromRow = data.Settings.ImportObjectKind.ToLower();
                    }
                    else
                    {
                        // Object's kind is read from the file (no restriction). We have ensured the class column presence earlier with CheckColumns( ) 
                        objClassFromRow = r[data.ClassColNum].ToString().ToLower();
                    }

                    /* Is there an existing object? */
                    if (data.KeyFieldsDict.Count > 0)
                    {
                        // When running the actual import, we already know the node ids from the import check (when check runs without errors)
                        if (data.MapRowToNodeId.ContainsKey(row) && data.MapRowToNodeId[row] > 0)
                        {
                            // Reuses the node id the check found, which avoids a second key lookup
                            // for the row.
                            existingNodeId = data.MapRowToNodeId[row];
                        }
                        else
                        {
                            // The fallback lookup passes check=false, so an ambiguous or unknown
                            // explicit match counts a skip inside the lookup. Without SkipErrors
                            // it throws, and the outer catch rolls back the batch.
                            existingNodeId = FindExistingObjectInEvidence(r, objClassFromRow, false, data.Settings.SkipErrors, data.Settings.IncludeScrapped, data);
                        }

                        // -1 means the lookup reported the row and the skip was already counted.
                        if (existingNodeId == -1)
                            continue;
                    }

                    if (data.UniqueFieldsDict.Count > 0)
                    {
                        // Rows flagged by the check are skipped without a message;
                        // ViolatesUniqueness already reported them and counted them as skipped.
                        if (data.MapRowViolatesUniq.ContainsKey(row) && data.MapRowViolatesUniq[row])
                            continue;
                    }


                    // A class the check could not resolve is either missing here or mapped to 0,
                    // and both leave objectClassId at 0.
                    if (data.MapClassClassId.ContainsKey(objClassFromRow))
                    {
                        objectClassId = data.MapClassClassId[objClassFromRow];
                    }


                    // Set to true in the branch where a matching object exists, meaning the row
                    // updates rather than creates. Key properties are then left untouched and the
                    // update counter can grow.
                    bool existingObjNotFound = false;

                    if (existingNodeId == 0)  /* No objects found → create object */
                    {
                        // An empty Exception is thrown to reach the outer catch, which logs the
                        // row number, rolls back the current batch and marks the import finished
                        // with an error.
                        if (objectClassId == 0)
                        {
                            WriteRedLine(data, $"  Error: There is no template for class '{objClassFromRow}'.");
                            data.InputRecSkipped++;
                            if (data.Settings.SkipErrors)
                                continue;
                            else
                                throw new Exception();
                        }

                        int parentId = 0;
                        // Parent choice: a positive ImportedObjectsParentId is used as given.
                        // Null, zero or a negative value falls back to the imported-objects
                        // folder.
                        if (data.Settings.ImportedObjectsParentId.HasValue)
                        {
                            if (data.Settings.ImportedObjectsParentId.Value > 0)
                            {
                                parentId = data.Settings.ImportedObjectsParentId.Value;

                                // If an import target folder is given, use a different algorithm for template property value generation.
                                // In this case we only check whether the whole target folder resides in templates and samples folder category.
                                inTemplatesSamplesOrPropCategories = !objectRepository.IsInTemplatesSamplesOrPropCategories(parentId);
                            }
                            else
                            {
                                parentId = importRootId;
                            }
                        }
                        else
                        {
                            parentId = importRootId;
                        }

                        // Create folder with Report sets in it, copy template, insert template id into folder
                        if (IsClassComputer(objectClassId, data))
                        {
                            // Find report set template
                            tempNodeId = objectRepository.GetComputerTemplateSetId(objectClassId);

                            if (tempNodeId != 0)
                            {
                                // Create folder
                                try
                                {
                                    // The folder becomes the new object's parent and also the
                                    // tempNodeId passed to IdSeq generation. Class 6, the name and
                                    // the flags are passed exactly as written.
                                    parentId = objectService.Create(6, "Sestava", parentId, propertiesImportUserId, false, true, tempNodeId, importStart);
                                    tempNodeId = parentId;
                                }
                                catch (SqlException ex)
                                {
                                    // A SqlException is rethrown as a plain Exception carrying its
                                    // message, so a database error aborts the batch even with
                                    // SkipErrors. Other exceptions skip the row when SkipErrors is
                                    // set.
                                    data.InputRecFailed++;
                                    throw new Exception(ex.Message);
                                }
                                catch (Exception)
                                {
                                    data.InputRecFailed++;
                                    if (data.Settings.SkipErrors)
                                        continue;
                                    else
                                        throw new Exception(); /* Error writing error message is in the catch statement of the main foreach loop. */
                                }
                            }
                        }

                        /* Create new object */
                        try
                        {
                            // The new object is named with the lower-cased class name.
                            // AmCalcNodeName later recalculates names from the data and the
                            // template set.
                            existingNodeId = objectService.Create(objectClassId, objClassFromRow, parentId, propertiesImportUserId, false, true, null, importStart);
                        }
                        catch (SqlException ex)
                        {
                            data.InputRecFailed++;
                            throw new Exception(ex.Message);
                        }
                        catch (Exception)
                        {
                            data.InputRecFailed++;
                            if (data.Settings.SkipErrors)
                                continue;
                            else
                                throw new Exception(); /* Error writing error message is in the catch statement of the main foreach loop. */
                        }


                        data.ObjectsCreated++;
                        newObjects.Add(existingNodeId);
                    }
                    else
                    {
                        existingObjNotFound = true;
                    }

                    // Reached for an existing object whose row class did not resolve; it aborts
                    // through the outer catch.
                    if (objectClassId == 0)
                        throw new Exception("Unknown error (ClassId is 0).");


                    currObjectParentIds.Add(existingNodeId);

                    var propertiesToApply = new List<Property>();
                    // Property kinds of the object's template. Only columns that match one of them
                    // by name, ignoring case, are written.
                    IEnumerable<tblKind> mandProperties = objectPropertyRepository.GetTemplatePropertiesKindsFromObject(existingNodeId);

                    foreach (var property in data.PropertyDict.Values)
                    {
                        // Key columns of matched objects are not written back, since their values
                        // were used to find the object.
                        if (existingObjNotFound && property.IsKey)
                            continue;

                        int propDataType = 1;
                        dynamic propValue = "";
                        bool isInheritable = false;

                        var mp = mandProperties.Where(k => k.txtName.ToLower() == property.Name.ToLower()).FirstOrDefault();

                        // A column absent from this template only produces a warning, and the rest
                        // of the row is still imported.
                        if (mp == null)
                        {
                            WriteYellowLine(data, $"  Warning: Property '{property.Name}' does not exist on template of class '{objClassFromRow}'.");
                            continue;
                        }

                        // Loads the stored property so its value can be compared. When none
                        // exists, a new Property is prepared with the kind's id and data type.
                        Property prop = objectPropertyService.LoadByName(mp, existingNodeId);
                        if (prop != null)
                        {
                            propValue = prop.Value;
                            propDataType = mp.KindDataTypeId;
                            isInheritable = prop.IsInheritable;
                        }
                        else
                        {
                            prop = new Property { ObjectId = existingNodeId, KindId = mp.intKindId, IsInheritable = isInheritable, KindDataType = (Kind.DataType)mp.KindDataTypeId };
                        }

                        // Reads the cell by the column position recorded in the ColumnProperty.
                        string propertyValue = (string)r.ItemArray[property.ColumnPos];

                        dynamic convertedValue = null;
                        string log = "";
                        try
                        {
                            // If conversion throws, the property is left out and keeps its
                            // current value.
                            convertedValue = CsvHelpers.ConvertFromCsv(propertyValue, propDataType, data.Settings, out log);
                        }
                        catch (Exception)
                        {
                            WriteYellowLine(data, $"Line {row}: Value '{propertyValue}' of the property '{property.Name}' {log}");
                            continue;
                        }

                        // Only values that differ from the stored ones are written, which also
                        // decides whether an existing object counts as updated.
                        if (AreDifferentForImport(mp, propValue, convertedValue))
                        {
                            prop.Value = convertedValue;
                            propertiesToApply.Add(prop);
                        }
                    }

                    // Assign software profile to computers
                    bool swAssignmentInfo = false;

                    // For computer classes with a swprofile column, an empty cell removes the
                    // profile, and a name is resolved through MapSwProfileId. A name missing from
                    // the map throws KeyNotFoundException outside the inner try, which aborts the
                    // batch.
                    if (IsClassComputer(objectClassId, data))
                    {
                        if (data.SwProfileColNum != -1)
                        {
                            int? swProfileId = null;
                            bool isRemoveValue = false;

                            // Empty value fot SW profile
                            if (!string.IsNullOrEmpty(r[data.SwProfileColNum].ToString()))
                            {
                                swProfileId = data.MapSwProfileId[(r[data.SwProfileColNum].ToString().ToLower())];
                            }
                            else
                            {
                                isRemoveValue = true;
                            }
                            // A positive result from SetProfile counts as a change for the update
                            // statistics even when no property changed.
                            if (swProfileRepository.SetProfile(new List<int> { existingNodeId }, swProfileId, isRemoveValue) > 0)
                                swAssignmentInfo = true;
                        }
                    }

                    try
                    {
                        // For new objects, generation runs when the target folder check allowed
                        // it. It receives the kinds about to be written from the file and the
                        // report-set folder id when there is one.
                        if (!existingObjNotFound & inTemplatesSamplesOrPropCategories)  // New object => values of properties with IdSeqId have to be generated no matter what other data source says
                            objectService.GeneratePropertyValuesFromIdSeq(propertiesImportUserId, existingNodeId, propertiesToApply.Select(p => p.KindId), false, tempNodeId);

                        // New objects always go through the update, even with no changed
                        // properties; existing objects go through it only when something changed.
                        if (propertiesToApply.Count > 0 || !existingObjNotFound)
                        {
                            objectPropertyService.UpdateForImportCsv(existingNodeId, propertiesImportUserId, propertiesToApply);

                            // User-type properties returned here are collected and applied after
                            // the loop, once every row has been written.
                            var delayedProps = objectPropertyService.GetDefferedUserTypeProperties(existingNodeId, propertiesImportUserId, propertiesToApply);

                            if (delayedProps.Any())
                            {
                                deferredUserTypeProperties.AddRange(delayedProps);
                            }
                        }

                        data.InputRecProcessed++;
                    }
                    catch (SqlException)
                    {
                        // SQL errors always abort the batch. Other errors skip the row when
                        // SkipErrors is set, and the row is then neither processed nor updated.
                        data.InputRecFailed++;
                        throw;
                    }
                    catch (Exception)
                    {
                        data.InputRecFailed++;
                        if (data.Settings.SkipErrors)
                            continue;
                        else
                            throw;
                    }
                    // Only matched objects with at least one changed property or a profile change
                    // count as updated; created objects are counted once in ObjectsCreated.
                    if (existingObjNotFound && (propertiesToApply.Count > 0 || swAssignmentInfo))
                    {
                        data.ObjectsUpdated++;
                    }
                }

                // There are UserName properties which are changed only after all
                // properties have been successfully imported.
                if (deferredUserTypeProperties.Any())
                {
                    // Still inside the open transaction, so a failure here rolls back only the
                    // last batch and the deferred changes.
                    objectPropertyService.ImportDeferredUserProperties(deferredUserTypeProperties, propertiesImportUserId);
                }

                if (newObjects.Any())
                {
                    // The first created id is reported so a caller can go straight to a newly
                    // created object.
                    data.Settings.ProgressReporter.CreatedObjectId = newObjects.FirstOrDefault();
                }

                if (data.Settings.CopyRelations)
                {
                    // Relations of the given source object are copied to every new object. A
                    // partial failure only adds a warning and does not abort the import.
                    if (data.Settings.CopyRelationsFromId is not null && newObjects.Any())
                    {
                        if (!objectRelationService.Copy(data.Settings.CopyRelationsFromId.Value, newObjects, propertiesImportUserId, false))
                        {
                            WriteYellowLine(data, Localization.SomeObjectRelationsCouldNotBeCreated);
                        }
                    }
                }


                // Example: with 120 rows the last in-loop update happens at row 100 and shows 83,
                // so 100 is set here. With 100 rows the loop already reached 100 at row 100.
                if (data.Table.Rows.Count % 50 != 0)  // Solves situation, where the last change to 100 % did not happen.
                    data.Settings.ProgressReporter.Percentage = 100;


                WriteLine(data, "Calculating new object names...");
                UpdateImportRecordProgress(data);

                /* Call CalcNodeName procedure to update calculated node name according to data and template set */
                dbMaintenanceRepository.AmCalcNodeName();
                WriteLine(data, "done");


                ShowStatistics(data);

                UpdateImportRecordProgress(data);

                // The asynchronous stocking recap is waited on synchronously, inside the
                // transaction, before the import is marked finished.
                if (data.Settings.TicketId != null)
                    objectAsyncService.AddStockingRecap(newObjects, data.Settings.TicketId.Value, propertiesImportUserId).GetAwaiter().GetResult();

                // The finished mark and the final batch are committed together.
                importRepository.SetFinished(data.Settings.RecordId);
                connection.CommitTransaction();

                // Runs after the commit, outside any transaction. For ids 12, 15 and 40,
                // CalculateRequiredPropertyAlert receives the string "12,15,40".
                foreach (int objectId in currObjectParentIds)
                {
                    objectPropertyRepository.UpdateCacheAfterObjectCreated(objectId);
                }

                string concatNodeIds = string.Join(",", currObjectParentIds.Select(n => n.ToString()).ToArray());
                objectPropertyRepository.CalculateRequiredPropertyAlert(concatNodeIds, false);
            }
            catch (Exception ex)
            {
                // Only the work since the last 50-row commit is undone; objects from earlier
                // batches stay in the database.
                connection.RollbackTransaction();
                
                data.InputRecFailed = data.InputRecFailed + 1;
                // Restores the counters to the last committed snapshot so the statistics reflect
                // what remains in the database.
                data.ObjectsUpdated = data.ObjectsUpdatedLastIteration;
                data.ObjectsCreated = data.ObjectsCreatedLastIteration;
                
                WriteRedLine(data, $"Error at line {row}: {ex}");
                WriteRedLine(data, $"  There were errors. Import was not processed.");

                ShowStatistics(data);

                // A fresh scope is needed because the transaction above was rolled back. It
                // records the final output and marks the import finished with its error flag set.
                using (var conn = dbContext.GetScope())
                {
                    conn.BeginTransaction();
                    UpdateImportRecordProgress(data);
                    importRepository.SetFinished(data.Settings.RecordId, true);
                    conn.CommitTransaction();
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Text kinds compare ordinally, with null treated as an empty string, so null and "" count
        /// as equal while "Abc" and "abc" differ. Other kinds use the dynamic != operator of the
        /// runtime values, so two numbers compare by value.
        /// </summary>
        private static bool AreDifferentForImport(tblKind propKind, dynamic currentValue, dynamic convertedValue)
        {
            // Text values are compared as strings, null being treated as an empty string
            if (propKind.KindDataTypeId == (int)Kind.DataType.Text)
            {
                bool isSame = string.Equals(currentValue ?? string.Empty, convertedValue ?? string.Empty, StringComparison.Ordinal);
                return !isSame;
            }
            else
            {
                bool isDifferent = currentValue != convertedValue;
                return isDifferent;
            }
        }

        /// <summary>
        /// ClassComputerDict must already be loaded; an id missing from it throws
        /// KeyNotFoundException.
        /// </summary>
        private bool IsClassComputer(int nClassId, CsvDataWrapper data) => data.ClassComputerDict[nClassId];

        /// <summary>
        /// Writes the input record counters and the created and updated object counts between two
        /// separator lines.
        /// </summary>
        private void ShowStatistics(CsvDataWrapper data)
        {
            WriteLine(data, "");
            WriteLine(data, "---------------------------------------------------------");
            WriteLine(data, $"   Input records: ");
            WriteGreenLine(data, $"      {data.InputRecTotal} total, {data.InputRecProcessed} processed, {data.InputRecSkipped} skipped, {data.InputRecFailed} failed");
            WriteColoredLine(data, $"   Objects: ", ConsoleColor.Gray);
            WriteGreenLine(data, $"      {data.ObjectsCreated} created, {data.ObjectsUpdated} updated");
            WriteColoredLine(data, "---------------------------------------------------------", ConsoleColor.Gray);
        }



        // Checks the input file for errors without actually processing an import
        private bool CheckImport(CsvDataWrapper data)
        {
            WriteLine(data, "Checking import...");

            // result collects every failed rule so that all problems in the file are reported in
            // one pass. Only the lookup errors inside the try and a file with no usable class
            // return early.
            bool result = true;
            string userTypePropDataNotFound = string.Empty;

            // Make dictionary of the key colums: <fieldname, column position> pairs
            data.KeyFieldsDict = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            // Each configured key name is matched to a header ignoring case. For example, "NodeId"
            // finds a column headed "nodeid".
            if (data.Settings.keyFields != null)
            {
                HashSet<string> keyDuplicitiesFound = new HashSet<string>();

                foreach (string key in data.Settings.keyFields)
                {
                    int keyPosition = -1;

                    foreach (DataColumn column in data.Table.Columns)
                    {
                        if (column.ColumnName.ToLower() == key.ToLower())
                        {
                            keyPosition = data.Table.Columns.IndexOf(column);

                            // Using the class or swprofile column as a key is reported and fails
                            // the check, but the key is still added to the dictionary.
                            if (keyPosition == data.ClassColNum)
                            {
                                WriteRedLine(data, "  Error: Class column cannot be key field.");
                                result = false;
                            }
                            else if (keyPosition == data.SwProfileColNum)
                            {
                                WriteRedLine(data, "  Error: 'SwProfile' column cannot be key field.");
                                result = false;
                            }

                            try
                            {
                                // Add throws ArgumentException when the same key appears twice in
                                // the settings; the HashSet makes sure each duplicate is reported
                                // once, after the loop.
                                data.KeyFieldsDict.Add(key, data.Table.Columns.IndexOf(column));
                            }
                            catch (ArgumentException)
                            {
                                keyDuplicitiesFound.Add(key);
                                result = false;
                            }
                        }
                    }

                    if (keyPosition == -1)
                    {
                        WriteRedLine(data, $"  Error: Key field '{key}' not found in the input file.");
                        result = false;
                    }
                }

                keyDuplicitiesFound.ToList().ForEach(keyItem => WriteRedLine(data, "  Error: Key field '" + keyItem + "' was specified multiple times in the settings."));
            }


            // All database lookups of the check run inside a single scope with a transaction,
            // which is rolled back when any of them throws.
            using (var connection = dbContext.GetScope())
            {
                connection.BeginTransaction();

                MapUsersDictPrepare(data);

                try
                {
                    /* Prepare dictionary of properties: <propertyname, propertykind> pairs for insert and update */
                    data.PropertyDict = new Dictionary<string, ColumnProperty>();

                    // With no kind carrying the responsible-person code the id is -1, which no
                    // column matches, so the responsible-user check never runs.
                    int respPersonKindId = objectPropertyKindRepository.GetByCode(tblKind.KindCode.PersonResponsibleForAsset)?.intKindId ?? -1;

                    /* Set storage for property names, to find duplicates */
                    HashSet<string> propertiesDuplicitiesFound = new HashSet<string>();

                    foreach (DataColumn column in data.Table.Columns) /* Fill data.PropertyDict */
                    {
                        // The class and swprofile columns are handled on their own and never
                        // become properties.
                        if (data.Table.Columns.IndexOf(column) != data.ClassColNum && data.Table.Columns.IndexOf(column) != data.SwProfileColNum)  /* We have already found the class column, we do not want to process it twice */
                        {
                            int propkindid = -1;
                            int propDataTypeId = -1;
                            bool isUnique = false;
                            bool propGlobalScope = false;
                            string columnName = "";

                            {
                                // A "nodeid" column is only a key column; it is neither looked up
                                // as a property kind nor added to PropertyDict.
                                if (column.ColumnName.ToLower() != "nodeid")
                                {

                                    // The first kind returned for the lower-cased column name
                                    // provides the id, uniqueness, scope, data type and storage
                                    // column name.
                                    var props = objectPropertyKindRepository.GetByName(column.ColumnName.ToLower());

                                    if (props.Count() > 0)
                                    {
                                        var first = props.First();

                                        propkindid = first.intKindId;
                                        isUnique = first.bolUnique;
                                        propGlobalScope = first.bolGlobalScope;
                                        propDataTypeId = first.KindDataTypeId;
                                        columnName = first.ColumnName;
                                    }
                                    else if (props.Count() > 1)
                                    {
                                        WriteRedLine(data, "  Error: There are more property kinds with the same name.");
                                        result = false;
                                    }

                                    if (isUnique)
                                    {
                                        // Unique kinds are registered so that ViolatesUniqueness
                                        // can check each row against the database. The loop below
                                        // catches duplicates within the file itself.
                                        data.UniqueFieldsDict.Add(column.ColumnName.ToLower(), new UniqueField(propkindid, columnName, column.ColumnName.ToLower(), data.Table.Columns.IndexOf(column), propGlobalScope, propDataTypeId));

                                        Dictionary<string, List<string>> dedup = new();
                                        List<string> propGlobalScopeAlreadySeen = new();
                                        foreach (DataRow row in data.Table.Rows)
                                        {
                                            string className = data.ClassColNum < 0 ? data.Settings.ImportObjectKind : (string)row[data.ClassColNum];
                                            string propertyValue = string.Empty;

                                            try { propertyValue = (string)row[(column.ColumnName.ToLower())]; }
                                            catch
                                            {
                                                WriteRedLine(data, $"  Error on line {data.Table.Rows.IndexOf(row) + 2}: Unexpected value detected.");
                                                result = false;
                                                continue;
                                            }

                                            if (!string.IsNullOrEmpty(propertyValue))
                                            {
                                                propertyValue = propertyValue.TrimEnd();

                                                if (propGlobalScope)
                                                {
                                                    if (propGlobalScopeAlreadySeen.Contains(propertyValue))
                                                    {
                                                        WriteRedLine(data, $"Line {(data.Table.Rows.IndexOf(row) + 2)}: Value '{propertyValue}' of the property '{column.ColumnName}' violates uniqueness in the import file.");
                                                        result = false;
                                                    }
                                                    else
                                                    {
                                                        propGlobalScopeAlreadySeen.Add(propertyValue);
                                                    }
                                                }
                                                else
                                                {
                                                    if (dedup.ContainsKey(className))
                                                    {
                                                        if (dedup[className].Contains(propertyValue))
                                                        {
                                                            WriteRedLine(data, $"Line {(data.Table.Rows.IndexOf(row) + 2)}: Value '{propertyValue}' of the property '{column.ColumnName}' violates uniqueness in the import file.");
                                                            result = false;
                                                        }
                                                        else
                                                        {
                                                            dedup[className].Add(propertyValue);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        dedup.Add(className, new List<string> { propertyValue });
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // An unknown column only produces a warning, but it still
                                    // fails the check.
                                    if (propkindid == -1)
                                    {
                                        WriteYellowLine(data, $"  Warning: Property '{column.ColumnName}' does not exist.");
                                        result = false;
                                    }

                                    // A date passes if it parses, either exactly with the
                                    // configured DateTimeFormat under the invariant culture or
                                    // with DateTime.Parse. The formatted string is discarded, so
                                    // only the parsing decides.
                                    if (propDataTypeId == (int)Kind.DataType.DateTime)
                                    {
                                        foreach (DataRow dr in data.Table.Rows)
                                        {
                                            string date = dr[column].ToString();

                                            if (!string.IsNullOrEmpty(date))
                                            {
                                                try
                                                {
                                                    CultureInfo czCulture = new(1029);
                                                    DateTime chkDate;

                                                    if (data.Settings.DateTimeFormat != null)
                                                    {
                                                        chkDate = DateTime.ParseExact(date, data.Settings.DateTimeFormat, System.Globalization.CultureInfo.InvariantCulture);
                                                        chkDate.ToString("d. M. yyyy", czCulture);
                                                    }
                                                    else
                                                    {
                                                        chkDate = DateTime.Parse(date);
                                                        chkDate.ToString("d. M. yyyy", czCulture);
                                                    }
                                                }
                                                catch
                                                {
                                                    WriteYellowLine(data, $"Line {data.Table.Rows.IndexOf(dr) + 2}: Value '{date}' of the property '{column.Caption}' has wrong date format.");
                                                    result = false;
                                                }
                                            }
                                        }
                                    }
                                    // Overlong text only produces a warning and does not fail the
                                    // check.
                                    if (propDataTypeId == (int)Kind.DataType.Text)
                                    {
                                        foreach (DataRow row in data.Table.Rows)
                                        {
                                            if (row[column].ToString().Length > CsvHelpers.maxPropTxtValueLen)
                                            {
                                                WriteYellowLine(data, $"Line {data.Table.Rows.IndexOf(row) + 2}: Value of the property '{column.Caption}' is longer than 255 characters. The value will be truncated during import.");
                                            }
                                        }
                                    }

                                    // Responsible users loading (data.mapResponsibleUsers)
                                    if (propDataTypeId == (int)Kind.DataType.UserList && propkindid == respPersonKindId)
                                    {
                                        // Only the responsible-person column is checked. Its
                                        // caption is kept for the error message, and each
                                        // non-empty value is recorded as unresolved together with
                                        // the table index of its last occurrence.
                                        if (string.IsNullOrEmpty(userTypePropDataNotFound))
                                        {
                                            userTypePropDataNotFound = column.Caption;
                                        }
                                        foreach (DataRow row in data.Table.Rows)
                                        {
                                            string perResp = row[column].ToString();
                                            if (!string.IsNullOrEmpty(perResp))
                                            {
                                                data.MapResponsibleUsers[perResp] = false;
                                                data.MapResponsibleUsersToLine[perResp] = data.Table.Rows.IndexOf(row);
                                            }
                                        }
                                    }

                                    // Commas become dots and spaces are removed before parsing, so
                                    // "1 234,5" is parsed as "1234.5". A value with both commas
                                    // and dots ends up with several dots. Any parse error fails
                                    // the check.
                                    if (propDataTypeId == (int)Kind.DataType.Number)
                                    {
                                        foreach (DataRow row in data.Table.Rows)
                                        {
                                            string resultValue = row[column].ToString();
                                            if (!string.IsNullOrEmpty(resultValue))
                                            {
                                                try
                                                {
                                                    CultureInfo invariant = new(1033);
                                                    /* Replace all commas and spaces with the dot and no space*/
                                                    resultValue = resultValue.Replace(",", ".");
                                                    resultValue = resultValue.Replace(" ", "");
                                                    double numberOutput = double.Parse(resultValue, invariant);
                                                    resultValue = numberOutput.ToString(invariant);
                                                }
                                                catch
                                                {
                                                    WriteYellowLine(data, $"Line {data.Table.Rows.IndexOf(row) + 2}: Value '{resultValue}' of the property '{column.Caption}' does not have a numeric format.");
                                                    result = false;
                                                }
                                            }
                                        }
                                    }

                                    {
                                        // ColumnProperty is built from the kind id, an empty
                                        // value, the lower-cased column name, the column index and
                                        // the key flag. Import and the preview match template
                                        // kinds by that name.
                                        int propertyKindId = propkindid;
                                        string propertyName = "";
                                        string propertyNameFromDict = column.ColumnName.ToLower();
                                        int propertyColumnIndex = data.Table.Columns.IndexOf(column);
                                        bool IsKeyColumn = data.Settings.keyFields?.Contains(column.ColumnName.ToLower()) ?? false;

                                        ColumnProperty prop = new(propertyKindId, propertyName, propertyNameFromDict, propertyColumnIndex, IsKeyColumn);

                                        try
                                        {
                                            // A second column with the same lower-cased name makes
                                            // Add throw; it is reported after the loop.
                                            data.PropertyDict.Add(column.ColumnName.ToLower(), prop);
                                        }
                                        catch (ArgumentException)
                                        {
                                            propertiesDuplicitiesFound.Add(column.ColumnName);
                                            result = false;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    propertiesDuplicitiesFound.ToList().ForEach(col => WriteRedLine(data, "  Error: Column '" + col + "' was specified more than once."));


                    // The default computer class name enables the software profile check, and the
                    // name of class 7 selects the rows whose user names go into MapUsers.
                    string swProfileTemplateClass = "";
                    string userTemplateClass = "";
                    if (data.SwProfileColNum != -1)
                    {
                        vClass swTemplClass = objectClassRepository.GetById(propertyRepository.AMDefaultComputerClass!.Value);
                        if (swTemplClass != null)
                        {
                            swProfileTemplateClass = swTemplClass.txtClass;
                        }
                        IEnumerable<tSwProfile> swProfiles = swProfileRepository.GetAll();
                        foreach (tSwProfile sp in swProfiles)
                        {
                            // Profile names are lower-cased. Two profiles whose names differ only
                            // in case make Add throw, which ends the check through the outer
                            // catch.
                            if (!string.IsNullOrEmpty(sp.sSwProfile) && sp.iSwProfileId != 0)
                                data.MapSwProfileId.Add(sp.sSwProfile.ToLower(), sp.iSwProfileId);
                        }
                    }

                    // mapClassTempSet detects repeated composite keys within the file, and
                    // intObjKeys detects two rows matching the same existing object.
                    var mapClassTempSet = new Dictionary<string, int>();
                    int rowNum = 0; /* Current line number, used for error messages */
                    var intObjKeys = new List<int>();
                    CultureInfo ci_us = new("en-us");

                    vClass userClass = objectClassRepository.GetById(7);
                    if (userClass != null)
                    {
                        userTemplateClass = userClass.txtClass;
                    }

                    string objClassFromRow = "";

                    var valuesPerClassPerColumn = new Dictionary<string, List<ValueClassLineTuple>>();

                    /* Iterate through records in the input file */
                    foreach (DataRow r in data.Table.Rows)
                    {
                        // rowNum is incremented before any continue, so it stays equal to Import's
                        // row for the same DataRow.
                        rowNum++;
                        int existingNodeId = 0;
                        string className = "";
                        string concatenatedKeys = "";
                        // Progress is printed every 50 rows, and it is persisted to the record
                        // only for background runs, where it goes into the output buffer.
                        if (rowNum % 50 == 0)
                        {
                            WriteLine(data, $"Line: {rowNum}/{data.Table.Rows.Count} - ({((double)rowNum / data.Table.Rows.Count).ToString("P01", ci_us)})");
                            if (data.Settings.RunInBackground)
                            {
                                UpdateImportRecordProgress(data);
                            }
                        }

                        // With a restriction, rows of other classes are skipped without being
                        // counted, and className stays empty, so the composite key below has no
                        // class prefix.
                        if (!string.IsNullOrEmpty(data.Settings.ImportObjectKind))
                        {
                            // Continue if class in the input file != the given restriction                            
                            if (data.ClassColNum != -1)
                            {
                                if (data.Settings.ImportObjectKind.ToLower() != ((string)r[data.ClassColNum]).ToLower())
                                {
                                    continue;
                                }
                            }
                            objClassFromRow = data.Settings.ImportObjectKind.ToLower();
                        }
                        else
                        {
                            objClassFromRow = r[data.ClassColNum].ToString().ToLower();
                            className = objClassFromRow;
                        }

                        // Every class met gets a 0 placeholder, to be resolved from the templates
                        // after the loop.
                        if (!data.MapClassClassId.ContainsKey(objClassFromRow))
                        {
                            data.MapClassClassId[objClassFromRow] = 0;
                        }


                        if (data.Settings.keyFields != null && data.KeyFieldsDict.Count > 0)
                        {
                            // check=true and skipError=true make the lookup report problems
                            // without throwing. -1 becomes 0 with a failed check, and the id is
                            // stored so Import can reuse a positive match.
                            existingNodeId = FindExistingObjectInEvidence(r, objClassFromRow, true, true, data.Settings.IncludeScrapped, data);

                            if (existingNodeId == -1)
                            {
                                existingNodeId = 0;
                                result = false;
                            }
                            data.MapRowToNodeId.Add(rowNum, existingNodeId);

                            foreach (var kfKey in data.KeyFieldsDict.Keys)
                            {
                                try
                                {
                                    // The composite key joins the class with each key value,
                                    // turning "/" into "./" and ending each value with "/". For
                                    // class "pc" and values "A/" and "1" this gives "pcA.//1/",
                                    // while values "A" and "/1" give "pcA/./1/", so the two stay
                                    // distinct.
                                    className = className + ((string)r[data.KeyFieldsDict[kfKey]]).Replace("/", "./") + "/";
                                    // Each key cell is also kept with its class and row for the
                                    // duplicate-value report after the loop.
                                    var valClassLineTuple = new ValueClassLineTuple((string)r[data.KeyFieldsDict[kfKey]], objClassFromRow, rowNum);
                                    if (valuesPerClassPerColumn.TryGetValue(kfKey, out var values))
                                        values.Add(valClassLineTuple);
                                    else
                                        valuesPerClassPerColumn.Add(kfKey, [valClassLineTuple]);
                                }
                                catch
                                {
                                    WriteRedLine(data, $"  Error on line {data.Table.Rows.IndexOf(r) + 2}: Unexpected value detected.");
                                    result = false;
                                }
                            }

                            // When nodeid is the only key and nothing matched, the composite check
                            // is skipped. That way several rows with an empty or zero nodeid can
                            // each create a new object.
                            bool isEmptyOrNewNodeId = true;
                            if (data.KeyFieldsDict.ContainsKey("nodeid"))
                            {
                                if (data.KeyFieldsDict.Keys.Count == 1)
                                {
                                    if (existingNodeId == 0)
                                        isEmptyOrNewNodeId = false;
                                }
                            }

                            // Check uniqueness of key columns conjunctions (together with class id) out of the import file
                            if (isEmptyOrNewNodeId)
                            {
                                try
                                {
                                    // A second row with the same composite key makes Add throw,
                                    // which fails the check.
                                    mapClassTempSet.Add(className, rowNum);
                                }
                                catch (ArgumentException)
                                {
                                    result = false;
                                }
                            }

                            // Two rows resolving to the same existing object would update it
                            // twice, so this is reported as an error.
                            if (existingNodeId != 0)
                            {
                                if (!intObjKeys.Contains(existingNodeId))
                                    intObjKeys.Add(existingNodeId);
                                else
                                {
                                    WriteRedLine(data, $"  Error: Duplicit object in the input file. Line {rowNum}.");
                                    result = false;
                                }
                            }
                        }

                        if (data.UniqueFieldsDict.Count > 0)
                        {
                            // Rows flagged here are skipped by Import and by the preview through
                            // MapRowViolatesUniq.
                            if (ViolatesUniqueness(existingNodeId, r, objClassFromRow, rowNum, data))
                            {
                                data.MapRowViolatesUniq[rowNum] = true;
                                result = false;
                            }
                        }



                        // Only rows whose class equals the default computer class are checked. An
                        // empty profile cell is accepted, because Import treats it as removing the
                        // profile.
                        if (objClassFromRow.ToLower() == swProfileTemplateClass.ToLower())
                        {
                            if (data.SwProfileColNum != -1)
                            {
                                bool isEmpty = string.IsNullOrEmpty(((string)r[data.SwProfileColNum]));
                                bool exists = ((data.MapSwProfileId.ContainsKey(r[data.SwProfileColNum].ToString().ToLower())));
                                if (!exists && !isEmpty)
                                {
                                    WriteRedLine(data, $"  Error: Line {rowNum} contains a non-existent sw profile name - '{(string)r[data.SwProfileColNum]}'.");
                                    result = false;
                                }
                            }
                        }

                        // User rows add their built name to MapUsers, so responsible-person values
                        // may refer to users created in the same file. A repeated name increases
                        // the count only when no key fields are configured.
                        if (objClassFromRow.ToLower() == userTemplateClass.ToLower())
                        {
                            IEnumerable<tblKind> nameProps = objectPropertyKindRepository.GetUserNameProperties();
                            string className1 = BuildUserNameFromTemplate(nameProps, r, data);
                            try
                            {
                                data.MapUsers.Add(className1, 1);
                            }
                            catch (ArgumentException)
                            {
                                if (data.Settings.keyFields == null)
                                    data.MapUsers[className1]++;
                            }
                        }
                    }

                    // Writes a message for every value repeated within the same class in a key
                    // column; it does not change result.
                    CheckKeyValueUniquenessPerClassPerColumn(valuesPerClassPerColumn, data);

                    // Adds the final progress line when the loop's last 50-row step did not land
                    // on the last row.
                    if (data.Table.Rows.Count % 50 != 0)
                    {
                        WriteLine(data, $"Line: {data.Table.Rows.Count}/{data.Table.Rows.Count} - ({"100.0 %"})");
                    }

                    // Builds a list of SQL Unicode literals with single quotes doubled. For
                    // classes pc and o'neil it gives N'pc',N'o''neil' once the trailing comma is
                    // trimmed.
                    string listOfClassNamesFromInputFilter = "";
                    foreach (string className in data.MapClassClassId.Keys)
                    {
                        listOfClassNamesFromInputFilter += String.Format("N'{0}',", className.ToLower().Replace("'", "''"));
                    }

                    listOfClassNamesFromInputFilter = listOfClassNamesFromInputFilter.TrimEnd(',');

                    // An empty list means no row passed the class restriction, and the check ends
                    // here.
                    if (listOfClassNamesFromInputFilter.Length == 0)
                    {
                        WriteRedLine(data, string.Format("Error: CSV does not contain any object kind \"{0}\".", data.Settings.ImportObjectKind));
                        return false;
                    }

                    // Properties could be inherited during import, but properties from csv must be something that exists
                    string listOfPropertyNamesFromInputFilter = "";
                    // The property list is built the same way from the lower-cased column names
                    // held in ColumnProperty.Name.
                    foreach (ColumnProperty prop in data.PropertyDict.Values)
                    {
                        listOfPropertyNamesFromInputFilter += String.Format("N'{0}',", prop.Name.ToLower().Replace("'", "''"));
                    }
                    listOfPropertyNamesFromInputFilter = listOfPropertyNamesFromInputFilter.TrimEnd(',');

                    if (listOfPropertyNamesFromInputFilter.Length > 0)
                    {
                        IEnumerable<dynamic> templateData;
                        try
                        {
                            // Returns one row per class and property pair with the Class, ClassId,
                            // PropName and KindId members read below. A failure usually comes from
                            // an invalid class name, so the check ends.
                            templateData = objectPropertyRepository.GetFromTemplates(listOfPropertyNamesFromInputFilter, listOfClassNamesFromInputFilter);
                        }
                        catch
                        {
                            WriteRedLine(data, "  Error during fetching properties for object classes in the CSV, please check your data. There can be an invalid object class.");
                            return false;
                        }

                        foreach (dynamic class_prop in templateData)
                        {
                            string classNameFromDB = class_prop.Class as string;
                            int classIdFromDB = class_prop.ClassId as int? ?? 0;
                            var clsPropName = class_prop.PropName;
                            int clsPropKindId = class_prop.KindId as int? ?? 0;
                            // MapClassClassId ignores case, so the class name from the database
                            // finds the entry for the file's lower-cased name; the first nonzero
                            // id is kept.
                            if (data.MapClassClassId[classNameFromDB] == 0)
                            {
                                data.MapClassClassId[classNameFromDB] = classIdFromDB;
                            }
                            if (clsPropKindId == 0)
                            {
                                WriteYellowLine(data, $"  Warning: Property does not exist in class '{classNameFromDB}' template.");
                            }
                        }
                    }
                    else
                    {
                        // Without property columns, classes are resolved by name alone.
                        IEnumerable<vClass> templateClasses = objectClassRepository.GetByNames(data.MapClassClassId.Keys);
                        foreach (vClass cl in templateClasses)
                        {
                            if (data.MapClassClassId[cl.txtClass] == 0)
                            {
                                data.MapClassClassId[cl.txtClass] = cl.intClassId;
                            }
                        }
                    }

                    // Do not process further if any of the object kinds is wrong
                    bool violates = false;
                    // A class still at 0 has no template or none of the given properties, and that
                    // fails the check.
                    foreach (string className in data.MapClassClassId.Keys)
                    {
                        if (data.MapClassClassId[className] == 0)
                        {
                            violates = true;
                            WriteRedLine(data, $"  Error: There is no template for class '{className}', or it does not contain any of the given properties.");
                        }
                    }
                    if (violates)
                        result = false;


                    if (data.MapResponsibleUsers.Count > 0)
                    {
                        // Enumerates a copy so that values in the original dictionary can be set
                        // inside the loop.
                        foreach (KeyValuePair<string, bool> kvp in new Dictionary<string, bool>(data.MapResponsibleUsers))
                        {
                            // A name counts as found if an existing user or a user row in the file
                            // produced it at least once.
                            if (data.MapUsers.ContainsKey(kvp.Key) && data.MapUsers[kvp.Key] >= 1)
                            {
                                data.MapResponsibleUsers[kvp.Key] = true;
                            }
                        }
                        foreach (KeyValuePair<string, bool> kvp in data.MapResponsibleUsers)
                        {
                            if (kvp.Value == false)
                            {
                                WriteRedLine(data, $"Line {data.MapResponsibleUsersToLine[kvp.Key]}: Value '{kvp.Key}' of the property '{userTypePropDataNotFound}' cannot be set – referenced object does not exist.");
                                result = false;
                            }
                        }
                    }

                    // A preview is built only for inline WebApp checks, since background runs
                    // report through the stored output instead.
                    if (!data.Settings.RunInBackground && data.Settings.Origin == ImportOrigin.WebApp)
                    {
                        CreatePreview(data);
                    }
                }
                catch (Exception exc)
                {
                    // Any exception in the lookups ends the check with false, and CheckFinished
                    // and Error on the reporter stay unset.
                    WriteRedLine(data, exc.ToString());
                    connection.RollbackTransaction();
                    return false;
                }
            }

            // Both flags are read by the caller; Error is the negation of the overall check
            // result.
            data.Settings.ProgressReporter.CheckFinished = true;
            data.Settings.ProgressReporter.Error = !result;

            return result;
        }


        /// <summary>
        /// Joins the row's non-empty values of the user name properties in the order the kinds are
        /// given, separated by ", ". Values X and Y give "X, Y", and a missing column or an empty
        /// cell is left out.
        /// </summary>
        private string BuildUserNameFromTemplate(IEnumerable<tblKind> nameProps, DataRow row, CsvDataWrapper data)
        {
            string userName = string.Empty;

            foreach (tblKind prop in nameProps)
            {
                int pos = data.Table.Columns.IndexOf(prop.txtName.ToLower());
                if (pos != -1)
                {
                    string value = row[pos].ToString();
                    if (!string.IsNullOrEmpty(value))
                    {
                        userName += string.IsNullOrEmpty(userName) ? value : ", " + value;
                    }
                }
            }

            return userName;

        }

        /// <summary>
        /// The repository returns the uniqueness violations of one row. Only the first is reported,
        /// the row is counted as skipped, and true fails the check.
        /// </summary>
        private bool ViolatesUniqueness(int iNodeId, DataRow row, string sClassName, int rowNum, CsvDataWrapper data)
        {
            var misc = objectPropertyRepository.ViolatesUniqueness(iNodeId, row, sClassName, data.UniqueFieldsDict, data.Settings);

            if (misc.Any())
            {
                var violated = misc.First();

                data.InputRecSkipped = data.InputRecSkipped + 1;

                WriteRedLine(data, string.Format("Line {0}: Value '{1}' of the property '{2}' violates uniqueness (with object '{3}').",
                    rowNum,
                    violated.PropertyValue,
                    violated.PropertyName,
                    violated.Obj));

                return true;
            }
            else
            {
                return false;
            }
        }


        // Looks in the database to find a matching object
        // Parameters:
        // check - passed to the lookup; when false, a failed match increments the skip counter
        // skipError - whether a failed match returns -1 instead of throwing
        private int FindExistingObjectInEvidence(DataRow row, string sClassName, bool check, bool skipError, bool includeScrapped, CsvDataWrapper data)
        {
            // Every property column, not only the key columns, is mapped to its kind, and the
            // kinds are loaded again for each row.
            var keyFieldKindsDict = data.PropertyDict.ToDictionary(p => p.Key, p => objectPropertyKindRepository.GetByKindId(p.Value.KindId));

            // A case-insensitive copy used to find the "nodeid" key column.
            var keyFieldColumnsDict = data.KeyFieldsDict.ToDictionary(k => k.Key, k => k.Value, StringComparer.OrdinalIgnoreCase);
            var existingObject = objectRepository.GetByKeyValues(row, data.KeyFieldsDict, keyFieldKindsDict, sClassName, check, includeScrapped, data.Settings);

            // A null result means that no object matched, and the row becomes a new object unless
            // it gives an explicit nonzero nodeid.
            if (existingObject is null) // Key values did not match → the given object (row) does not exist.
                return ReportExplicitNodeIdNotFound(row, keyFieldColumnsDict, check, skipError, data);

            int objId = 0;

            bool alreadyFound = false;
            // The first match gives the id, and a second match makes the keys ambiguous. That
            // returns -1 with SkipErrors and throws otherwise.
            foreach (var match in existingObject)
            {
                if (objId == 0)
                {
                    objId = match.intNodeId;
                }
                else
                {
                    WriteRedLine(data, $"  Error: Found more than one object with the same key properties. (Object IDs: {objId}, {match.intNodeId})");

                    if (!check) { ++data.InputRecSkipped; }

                    if (skipError)
                    {
                        alreadyFound = true;
                        break;
                    }
                    else
                    {
                        throw new Exception();
                    }
                }

            } //foreach

            if (alreadyFound)
                return -1;

            // An empty result is handled like null: a new object, unless the row gives an explicit
            // nodeid.
            if (objId == 0)
                return ReportExplicitNodeIdNotFound(row, keyFieldColumnsDict, check, skipError, data);

            return objId;
        }

        // An explicit nonzero nodeid that does not resolve to an object is an error and not a
        // request to create one. A cell that is not an integer is not treated as explicit.
        private int ReportExplicitNodeIdNotFound(DataRow row, Dictionary<string, int> keyFieldColumnsDict, bool check, bool skipError, CsvDataWrapper data)
        {
            // Examples: a nodeid cell of "", "0" or "abc" returns 0 and the row creates an object.
            // An unmatched "123" is reported, returning -1 with skipError and throwing otherwise.
            if (!keyFieldColumnsDict.ContainsKey("nodeid") || !int.TryParse(row[keyFieldColumnsDict["nodeid"]].ToString(), out int givenNodeId) || givenNodeId == 0)
                return 0;

            WriteRedLine(data, $"  Error: Object not found. (Object ID: {givenNodeId})");

            if (!check) { ++data.InputRecSkipped; }

            if (skipError)
                return -1;

            throw new Exception();
        }

        /// <summary>
        /// Records the positions of the class and swprofile columns and fails on a second column of
        /// either kind. The class column is required only when the settings give no object kind.
        /// </summary>
        private bool CheckColumns(CsvDataWrapper data)
        {
            foreach (DataColumn column in data.Table.Columns)
            {
                // Class column is special – we need to find it and store its column position
                if (IsClassColumnName(column.ColumnName))
                {
                    if (data.ClassColNum > -1)
                    {
                        WriteRedLine(data, "  Error: There is more than one 'class' column in the source file.");
                        return false;
                    }

                    data.ClassColNum = data.Table.Columns.IndexOf(column);
                }
                else if (IsSwProfileColumnName(column.ColumnName))
                {
                    if (data.SwProfileColNum > -1)
                    {
                        WriteRedLine(data, "  Error: There is more than one 'SwProfile' column in the source file.");
                        return false;
                    }

                    data.SwProfileColNum = data.Table.Columns.IndexOf(column);
                }
            }

            if (data.Settings.ImportObjectKind == null)
            {
                if (data.ClassColNum == -1)
                {
                    WriteRedLine(data, "  Error: No 'class' column entered.");
                    return false;
                }
            }

            return true;
        }

        // Reads the input csv into a data table
        private bool ReadCsvToTable(CsvDataWrapper data, Stream inputStream = null)
        {
            using Stream input = inputStream ?? new MemoryStream(importRepository.Get(data.Settings.RecordId).Source);

            // The source is the caller's stream or the stored record's bytes, and the using
            // statement disposes whichever one is used.
            try
            {
                using CsvReader csv = new CsvReader(input, Encoding.UTF8);

                csv.Separator = data.Settings.Separator;

                string[] cols;
                int line = 1;
                string dupColumn = "";

                try
                {
                    // Read table columns:
                    cols = csv.GetCsvLine();

                    // An empty file returns false without a message.
                    if (cols == null) return false;

                    foreach (string c in cols)
                    {
                        dupColumn = c;
                        // DataTable rejects a repeated column name with DuplicateNameException,
                        // and dupColumn holds the header being added so the error can name it.
                        data.Table.Columns.Add(c);
                    }

                    // Read values:
                    while ((cols = csv.GetCsvLine()) != null)
                    {

                        // Empty lines are skipped and not counted, so the line number in an error
                        // message counts only non-empty lines. A row with more values than columns
                        // makes Rows.Add throw.
                        if (cols.Length != 0)
                        {
                            line++;
                            data.Table.Rows.Add(cols);
                        }
                    }

                }
                catch (DuplicateNameException)
                {
                    WriteRedLine(data, "  Error: Column '" + dupColumn + "' was specified more than once.");

                    return false;
                }
                catch (Exception ex)
                {
                    WriteRedLine(data, $"  CSV error at line {line}: {ex.Message}");
                    return false;
                }
            }
            catch (Exception)
            {
                WriteRedLine(data, "  Error: Could not access the input CSV file.");
                return false;
            }

            return true;
        }


        /// <summary>
        /// Seeds MapUsers with the names of existing user objects. Names that occur more than once
        /// are counted, using the dictionary's default case-sensitive comparison.
        /// </summary>
        private void MapUsersDictPrepare(CsvDataWrapper data)
        {
            IEnumerable<tblNode> users = objectRepository.GetByKind(tblClass.ClassCode.User, false);
            string userName;

            foreach (tblNode user in users)
            {
                userName = user.txtName;
                try
                {
                    data.MapUsers.Add(userName, 1);
                }
                catch (ArgumentException)
                {
                    data.MapUsers[userName]++;
                }
            }
        }

        /// <summary>
        /// Groups each key column's values by class and value, then writes one message per value
        /// that occurs more than once.
        /// </summary>
        private void CheckKeyValueUniquenessPerClassPerColumn(Dictionary<string, List<ValueClassLineTuple>> values, CsvDataWrapper data)
        {
            foreach (var (columnName, items) in values)
            {
                items
                    .GroupBy(vclt => new
                    {
                        vclt.className,
                        vclt.value
                    })
                    .Select(grp => new
                    {
                        grp.Key.value,
                        count = grp.Count()
                    })
                    .Where(grp => grp.count > 1)
                    .ToList()
                    .ForEach(occurrence =>
                    {
                        WriteLine(data, $"Error: Value '{occurrence.value}' was found multiple times in the key column '{columnName}'.");
                    });
            }
        }

        /// <summary>
        /// Persists the percentage, the buffered output, both object counters and the created
        /// object id to the import record.
        /// </summary>
        private void UpdateImportRecordProgress(CsvDataWrapper data)
        {
            importRepository.SetProgress(data.Settings.RecordId, data.Settings.ProgressReporter.Percentage, data.Settings.ProgressReporter.OutputBuffer.ToString(), data.ObjectsCreated, data.ObjectsUpdated, data.Settings.ProgressReporter.CreatedObjectId);
        }

        private bool IsClassColumnName(string name)
        {
            return ClassColumnAliases.Contains(name);
        }

        private bool IsSwProfileColumnName(string name)
        {
            return string.Equals(name, "swprofile", StringComparison.OrdinalIgnoreCase);
        }

        private void WriteRedLine(CsvDataWrapper data, string message)
        {
            WriteColoredLine(data, message, ConsoleColor.Red);
        }

        private void WriteGreenLine(CsvDataWrapper data, string message)
        {
            WriteColoredLine(data, message, ConsoleColor.DarkGreen);
        }

        private void WriteYellowLine(CsvDataWrapper data, string message)
        {
            WriteColoredLine(data, message, ConsoleColor.Yellow);
        }

        /// <summary>
        /// Background runs buffer the output for the import record, and inline runs write to the
        /// reporter's TextWriter when it has one.
        /// </summary>
        private void WriteLine(CsvDataWrapper data, string message = "")
        {
            if (data.MuteOutput) { return; }

            if (data.Settings.RunInBackground)
            {
                data.Settings.ProgressReporter.OutputBuffer.AppendLine(message);
            }
            else
            {
                data.Settings.ProgressReporter.TextWriter?.WriteLine(message);
            }
        }


        /// <summary>
        /// The colour affects only the TextWriter. Buffered output keeps plain text, and the colour
        /// is switched even while output is muted.
        /// </summary>
        private void WriteColoredLine(CsvDataWrapper data, string message, ConsoleColor color)
        {
            data.Settings.ProgressReporter.TextWriter?.SetTextColor(color);
            WriteLine(data, message);
            data.Settings.ProgressReporter.TextWriter?.ResetColor();
        }

        /// <summary>
        /// The preview lists the objects an import would create or update, and then their resulting
        /// property values.
        /// </summary>
        private void CreatePreview(CsvDataWrapper data)
        {
            data.Settings.ProgressReporter.Preview = CreatePreviewObjects(data);
            AddPropertiesToPreviews(data);
        }

        /// <summary>
        /// Repeats Import's row selection without writing anything. RowPositionInDataTable keeps
        /// the zero-based table index so AddPropertiesToPreviews can reread the row. An exception
        /// ends the loop and returns the objects gathered so far.
        /// </summary>
        private List<ObjectPreview> CreatePreviewObjects(CsvDataWrapper data)
        {
            var preview = new List<ObjectPreview>();
            int row = 0; /* Current line number, used for error messages */

            try
            {
                data.ClassComputerDict = objectClassRepository.GetAll().ToDictionary(k => k.intClassId, k => k.bComputer);

                /* Iterate through records in the input file */
                foreach (DataRow r in data.Table.Rows)
                {
                    row++;

                    int existingNodeId = 0;
                    int objectClassId = 0;
                    ObjectPreview objectPreview = new ObjectPreview();
                    objectPreview.RowPositionInDataTable = row - 1;

                    /* Read object type and skip iteration if it does not match the restriction passed as parameter */

                    string objClassFromRow = string.Empty;
                    if (data.Settings.ImportObjectKind != null)
                    {
                        if (data.ClassColNum != -1)
                        {
                            if (data.Settings.ImportObjectKind.ToLower() != ((string)r[data.ClassColNum]).ToLower())
                            {
                                // continue if kind in the input file != the target
                                data.InputRecSkipped++;
                                continue;
                            }
                        }

                        objClassFromRow = data.Settings.ImportObjectKind.ToLower();
                    }
                    else
                    {
                        // Object's kind is read from the file (no restriction). We have ensured the class column presence earlier with CheckColumns( ) 
                        objClassFromRow = r[data.ClassColNum].ToString().ToLower();
                    }
                    /* Is there an existing object? */
                    if (data.KeyFieldsDict.Count > 0)
                    {
                        // Node ids may already be known from the import check
                        if (data.MapRowToNodeId.ContainsKey(row) && data.MapRowToNodeId[row] > 0)
                        {
                            existingNodeId = data.MapRowToNodeId[row];
                        }
                        else
                        {
                            existingNodeId = FindExistingObjectInEvidence(r, objClassFromRow, false, data.Settings.SkipErrors, data.Settings.IncludeScrapped, data);
                        }

                        if (existingNodeId == -1)
                            continue;
                    }

                    if (data.UniqueFieldsDict.Count > 0)
                    {
                        if (data.MapRowViolatesUniq.ContainsKey(row) && data.MapRowViolatesUniq[row])
                            continue;
                    }

                    if (data.MapClassClassId.ContainsKey(objClassFromRow))
                    {
                        objectClassId = data.MapClassClassId[objClassFromRow];
                    }

                    if (existingNodeId == 0)  /* No objects found → create object */
                    {
                        objectPreview.IsNew = true;

                        // New rows whose class did not resolve are left out of the preview.
                        if (objectClassId == 0)
                        {
                            continue;
                        }

                        objectPreview.ClassId = objectClassId;
                        objectPreview.ClassName = objectClassRepository.GetById(objectClassId).txtClass;

                        if (data.Settings.ImportedObjectsParentId.HasValue)
                        {
                            // Same rule as in Import: generated values are shown only when a
                            // positive target folder lies outside the template, sample and
                            // property categories.
                            if (data.Settings.ImportedObjectsParentId.Value > 0)
                            {
                                int parentId = data.Settings.ImportedObjectsParentId.Value;

                                // If an import target folder is given, use a different algorithm for template property value generation.
                                // In this case we only check whether the whole target folder resides in templates and samples folder category.
                                objectPreview.ShouldGenerateValues = !objectRepository.IsInTemplatesSamplesOrPropCategories(parentId);
                            }
                        }
                    }
                    else
                    {
                        objectPreview.IsNew = false;
                        objectPreview.ExistingNodeId = existingNodeId;
                        // For an existing object the class comes from the database, not from the
                        // row.
                        objectPreview.ClassId = objectClassRepository.GetByObjectId(existingNodeId);
                        objectPreview.ClassName = objectClassRepository.GetById(objectPreview.ClassId).txtClass;
                    }

                    preview.Add(objectPreview);
                }
            }
            catch (Exception)
            {
                WriteRedLine(data, "CSV import - Error while calculating object preview.");
            }

            return preview;
        }

        /// <summary>
        /// Fills each preview with the values converted from its row, a pseudo-property for the
        /// software profile, placeholders for values still to be generated and every remaining
        /// template property. The remaining values are read from the default template for new
        /// objects and from the object itself for updates.
        /// </summary>
        private void AddPropertiesToPreviews(CsvDataWrapper data)
        {
            foreach (var objectPreview in data.Settings.ProgressReporter.Preview)
            {
                // Preparation of list of key/value pairs obtained from the row based on the columns configuration
                IEnumerable<tblKind> mandProperties = objectPropertyRepository.GetTemplatePropertiesKinds(objectPreview.ClassId);

                DataRow row = data.Table.Rows[objectPreview.RowPositionInDataTable];

                foreach (var property in data.PropertyDict.Values)
                {
                    // As in Import, key columns of existing objects are not shown as changes.
                    if (!objectPreview.IsNew && property.IsKey)
                        continue;

                    int propDataType = 1;
                    dynamic propValue = "";
                    bool isInheritable = false;

                    var mp = mandProperties.Where(k => k.txtName.ToLower() == property.Name.ToLower()).FirstOrDefault();

                    if (mp != null)
                    {
                        // For new objects ExistingNodeId is 0, so normally no stored property is
                        // found and a new one carries the kind's name.
                        Property prop = objectPropertyService.LoadByName(mp, objectPreview.ExistingNodeId);
                        if (prop != null)
                        {
                            propValue = prop.Value;
                            propDataType = mp.KindDataTypeId;
                            isInheritable = prop.IsInheritable;
                        }
                        else
                        {
                            prop = new Property { ObjectId = 0, KindId = mp.intKindId, Name = mp.txtName, IsInheritable = isInheritable, KindDataType = (Kind.DataType)mp.KindDataTypeId };
                        }

                        string propertyValue = (string)row.ItemArray[property.ColumnPos];

                        dynamic convertedValue = null;
                        try
                        {
                            // A value that cannot be converted is dropped from the preview
                            // silently; Import writes a warning for it instead.
                            convertedValue = CsvHelpers.ConvertFromCsv(propertyValue, propDataType, data.Settings, out string log);
                        }
                        catch (Exception)
                        {
                            continue;
                        }

                        if (propValue != convertedValue)
                        {
                            prop.Value = convertedValue;
                        }

                        // The property is listed whether or not its value changes.
                        objectPreview.Properties.Add(prop);
                    }
                }

                // Computer classes with a swprofile column get a property holding the resolved
                // profile id, or null for an empty cell.
                if (IsClassComputer(objectPreview.ClassId, data) && data.SwProfileColNum != -1)
                {
                    Property swProfile = new Property
                    {
                        Name = "SW Profile ID"
                    };

                    if (!string.IsNullOrEmpty(row[data.SwProfileColNum].ToString()))
                    {
                        swProfile.Value = data.MapSwProfileId[(row[data.SwProfileColNum].ToString().ToLower())];
                    }
                    else
                    {
                        swProfile.Value = null;
                    }
                    objectPreview.Properties.Add(swProfile);
                }

                // Generating sequence template values for the preview
                if (objectPreview.IsNew && objectPreview.ShouldGenerateValues)
                {
                    // Generated kinds not already present are shown with a placeholder text
                    // instead of a value.
                    IEnumerable<SequenceKindModel> genProps = objectRepository.GetGeneratedProperties(objectPreview.ClassId);
                    IEnumerable<SequenceKindModel> allMissingGenProps = genProps.Where(gp => !objectPreview.Properties.Any(p => gp.kind.intKindId == p.KindId));
                    objectPreview.Properties.AddRange(allMissingGenProps.Select(gp => new Property { KindId = gp.kind.intKindId, Name = gp.kind.txtName, Value = "<To be generated>" }));
                }

                // Add non-mandatory properties
                IEnumerable<tblKind> notMandProperties = mandProperties.Where(k => !objectPreview.Properties.Any(recordedProp => recordedProp.KindId == k.intKindId));
                // Remaining properties are read from the class's default template for new objects
                // and from the object itself otherwise. Without a default template they are listed
                // with null values.
                int? templateId = objectPreview.IsNew ? objectClassRepository.GetDefaultTemplateId(objectPreview.ClassId) : objectPreview.ExistingNodeId;
                if (templateId is null)
                {
                    objectPreview.Properties.AddRange(notMandProperties.Select(mp => new Property { KindId = mp.intKindId, Name = mp.txtName, Value = null }));
                }
                else
                {
                    foreach (var property in notMandProperties)
                    {
                        object propValue = objectPropertyRepository.GetByKindId((int)templateId, property.intKindId);

                        objectPreview.Properties.Add(new Property() { KindId = property.intKindId, Name = property.txtName, Value = propValue });
                    }
                }
            }
        }



        private void ResetProgressBeforeImport(CsvDataWrapper data)
        {
            // Action is forced to Import before the import starts, so the record ends as a finished
            // import.
            data.Settings.Action = ImportAction.Import;
            // Clearing the buffer and zeroing the stored progress drops the check output, so the
            // record then shows only the import's own messages.
            data.Settings.ProgressReporter.OutputBuffer.Clear();
            importRepository.SetProgress(data.Settings.RecordId, 0, string.Empty, 0, 0, 0);
        }

        /// <summary>
        /// Counts the non-empty CSV lines and subtracts the header. For example, a header plus
        /// three data rows and one blank line gives 3.
        /// </summary>
        private int CountCsvRows(Stream csvStream, string separator, bool hasHeader = true)
        {
            int rowCount = 0;

            using CsvReader csv = new CsvReader(csvStream, Encoding.UTF8);

            csv.Separator = separator;

            // Reads until GetCsvLine returns null; the pattern binds each line to csvRow in the
            // same test.
            while (csv.GetCsvLine() is var csvRow and not null)
            {
                if (csvRow.Length != 0)
                {
                    rowCount++;
                }
            }

            if (hasHeader && rowCount > 0)
            {
                rowCount--;
            }

            return rowCount;
        }
        #endregion


        #region Helpers

        /// <summary>
        /// One key cell: its raw value, the lower-cased class of its row and the row's 1-based
        /// number.
        /// </summary>
        public record ValueClassLineTuple(string value, string className, int rowNumber);

        /// <summary>
        /// Describes one property column for import. Name is the lower-cased header matched against
        /// template kinds, ColumnPos is the index into the row's ItemArray, and IsKey excludes the
        /// column when updating matched objects.
        /// </summary>
        public class ColumnProperty
        {
            public string Value;
            public int KindId;
            public string Name;
            public int ColumnPos;
            public bool IsKey;

            /// <summary>
            /// CheckImport passes an empty string as value and the lower-cased column name as name,
            /// in that order.
            /// </summary>
            public ColumnProperty(
                int kindid,
                string value,
                string name,
                int columnPos,
                bool isKey
            )
            {
                this.KindId = kindid;
                this.Value = value;
                this.Name = name;
                this.ColumnPos = columnPos;
                this.IsKey = isKey;
            }

        }
        #endregion

    }
}
