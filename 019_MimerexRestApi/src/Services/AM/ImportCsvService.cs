/*
 * Imports CSV text sent over the REST API into asset management and turns the import's text log
 * into counts. ImportCsv checks rights, validates the content and the optional parent object, and
 * builds ImportCsvSettings around an in-memory UTF-8 stream and a writer that captures progress
 * output. It then calls API.AM.ImportCsv.Run. If the settings report background processing
 * afterwards, a fixed message is returned; otherwise ProcessResults reads the captured log through
 * GetCountFromLog.
 */
using Mimerex.API.AM;
using Mimerex.API.AM.Model.CsvImport;
using static Mimerex.API.AM.Model.ObjectRight;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Context;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Resources;
using Mimerex.RestApi.Services.AM.Interfaces;
using Mimerex.RestApi.Services.Common;
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Services.AM;

public class ImportCsvService : BaseService, IImportCsvService
{
    private IObjectClassRepository objectClassRepository;
    private Mimerex.RestApi.Repositories.AM.Interfaces.IObjectRepository objectRepository;

    public ImportCsvService(IObjectClassRepository objectClassRepository, Mimerex.RestApi.Repositories.AM.Interfaces.IObjectRepository objectRepository)
    {
        this.objectClassRepository = objectClassRepository;
        this.objectRepository = objectRepository;
    }

    /// <summary>
    /// The rights check comes first. An asset-management administrator passes. A Configurator
    /// passes only with CreateUnderObjectId set and the Create right on that object. Everyone else
    /// gets ForbiddenException before any input is validated.
    /// </summary>
    public async Task<ImportCsvResponse> ImportCsv(Models.AM.ImportCsv importCsv)
    {
        //Global admin can import CSV anywhere, but non-admin users can't import CSV anywhere
        if (!PersonRights.HaveGlobalRole(PersonPrincipal.CurrentPersonId, Enums.GlobalRole.AssetManagementAdministrator)
            && !(importCsv.CreateUnderObjectId.HasValue && PersonRights.HaveGlobalRole(PersonPrincipal.CurrentPersonId, Enums.GlobalRole.Configurator) && ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, importCsv.CreateUnderObjectId.Value, Right.Create)))
        {
            throw new ForbiddenException("User does not have permission to import CSV.");
        }

        if (string.IsNullOrEmpty(importCsv?.ContentCsv))
        {
            throw new BadRequestException("contentCsv must have a value");
        }

        // The parent is checked only when one is given; without one, ImportedObjectsParentId stays
        // null and placement is left to the import.
        if (importCsv.CreateUnderObjectId.HasValue && !(await objectRepository.ObjectExists(importCsv.CreateUnderObjectId.Value)))
        {
            throw new BadRequestException($"Invalid CreateUnderObjectId. Object {importCsv.CreateUnderObjectId.Value} was not found.");
        }

        string objectKind = null;

        if (importCsv.ObjectTypeId.HasValue)
        {
            // The numeric type id is turned into the class's txtClass name, which is what
            // ImportObjectKind expects; without an id it stays null.
            objectKind = objectClassRepository.GetById(importCsv.ObjectTypeId.Value).txtClass;
        }

        MemoryStream inputFileStream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(importCsv.ContentCsv));
        // The writer collects the import's progress text, which is later parsed for the counts and
        // returned as Log.
        var writer = new FormattedTextWriterRestApi();

        // Optional request values fall back as follows: discarded objects and error skipping
        // default to false, and the separator defaults to the ImportCSVColumnSeparator database
        // property.
        ImportCsvSettings settings = new ImportCsvSettings
        {
            InputFileStream = inputFileStream,
            Settings = new ImportCsvSettingsInternal()
            {
                DateTimeFormat = importCsv.DateTimeFormat,
                Action = ImportAction.Import,
                Origin = ImportOrigin.RestApi,
                ImportedObjectsParentId = importCsv.CreateUnderObjectId,
                ImportedByPersonId = PersonPrincipal.CurrentPersonId,
                ImportObjectKind = objectKind,
                ImportToDb = true,
                IncludeScrapped = importCsv.UpdateDiscardedObjects ?? false,
                Separator = importCsv.Separator ?? DbProperty.ImportCSVColumnSeparator,
                SkipErrors = importCsv.SkipErrors ?? false,
                ProgressReporter = new ImportCsvProgress() { TextWriter = writer },
                SkipCheck = false
            }
        };

        if (!string.IsNullOrEmpty(importCsv.KeyFields))
        {
            // Split on commas with no trimming, so "Name, Serial" yields "Name" and " Serial".
            settings.Settings.keyFields = importCsv.KeyFields.Split(',');
        }

        API.AM.ImportCsv.Run(settings);

        // RunInBackground is not set in this method, so its value is whatever it holds after Run
        // returns.
        if (settings.Settings.RunInBackground)
        {
            return BeingProccessedInBackground(); 
        }

        return ProcessResults(writer.Writer.ToString());
    }

    /// <summary>
    /// Each counter is taken from the same log on its own; the log is returned trimmed, and null
    /// stays null.
    /// </summary>
    private ImportCsvResponse ProcessResults(string importOutput)
    {
        ImportCsvResponse response = new ImportCsvResponse
        {
            RecordsTotalCount = GetCountFromLog(importOutput, "total"),
            ObjectsCreatedCount = GetCountFromLog(importOutput, "created"),
            ObjectsUpdatedCount = GetCountFromLog(importOutput, "updated"),
            RecordsFailedCount = GetCountFromLog(importOutput, "failed"),
            RecordsProcessedCount = GetCountFromLog(importOutput, "processed"),
            RecordsSkippedCount = GetCountFromLog(importOutput, "skipped"),
            Log = importOutput?.Trim()
        };

        return response;
    }

    private int GetCountFromLog(string log, string resultName)
    {
        if (string.IsNullOrEmpty(log))
        {
            return 0;
        }

        // Matches the first number that is followed by a space and the result word; for example,
        // "12 total, 10 created" gives 12 for "total" and 10 for "created".
        var regexExpression = @"(\d+) " + resultName;
        Regex regex = new Regex(regexExpression);
        var match = regex.Match(log);
        // A failed match leaves group 1 empty, which gives 0; a digit run too long for an int
        // makes int.Parse throw OverflowException.
        var value = match.Groups[1]?.ToString();

        if (string.IsNullOrEmpty(value))
        {
            return 0;
        }

        return int.Parse(value);
    }

    /// <summary>
    /// Only Log is set, so every counter keeps its default value.
    /// </summary>
    private ImportCsvResponse BeingProccessedInBackground()
    {
        return new ImportCsvResponse
        {
            Log = "Import has started and the data will be processed soon."
        };
    }
}
