/*
 * Serves a form editor that works in two modes: when the context mode is State it delegates form
 * loading and saving to the status form service, and otherwise to the new-ticket section form
 * service. Column search merges repository suggestions with custom ticket columns, then drops
 * excluded ids and filters by title. It also stores per-section or per-status JavaScript, loads
 * field definitions and saves their option lists. BuildFilledFormTable renders submitted section
 * values as an HTML table by building rows per section and then joining them into one table
 * string.
 */
using Mimerex.API;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Utils;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Mappers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.FormEditor;
using static Mimerex.WebApp.Models.ColumnsControl;
using Mimerex.WebApp.Models.CustomItems;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Sections.FormEditor;
using Mimerex.WebApp.Repository.SD.FormEditor.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.SD.FormEditor.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;
using ICustomColumnsService = Mimerex.WebApp.Service.SD.Interfaces.ICustomColumnsService;
using Newtonsoft.Json;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;

namespace Mimerex.WebApp.Service.SD.FormEditor;

public class FormEditorService : IFormEditorService
{
    /// <summary>
    /// All dependencies are assigned only in the constructor and never reassigned, so the service
    /// keeps no other state between calls.
    /// </summary>
    IFormEditorJavascriptRepository _javascriptRepository;
    ITicketStatusFormEditorService _stateFormEditorService;
    INewTicketSectionFormService _newTicketFormService;
    IProcessesService _processesService;
    ICustomColumnsService _customColumnsService;
    IFormEditorRepository _formEditorRepository;
    IPropertyRepository _propertyRepository;
    IColumnValueService _apiColumnValueService;

    public FormEditorService(
        IFormEditorJavascriptRepository javascriptRepository,
        ITicketStatusFormEditorService stateFormEditorService,
        INewTicketSectionFormService newTicketFormService,
        IProcessesService processesService,
        ICustomColumnsService customColumnsService,
        IFormEditorRepository formEditorRepository,
        IPropertyRepository propertyRepository,
        IColumnValueService apiColumnValueService)
    {
        _javascriptRepository = javascriptRepository;
        _stateFormEditorService = stateFormEditorService;
        _newTicketFormService = newTicketFormService;
        _processesService = processesService;
        _customColumnsService = customColumnsService;
        _formEditorRepository = formEditorRepository;
        _propertyRepository = propertyRepository;
        _apiColumnValueService = apiColumnValueService;
    }

    /// <summary>
    /// In State mode the process id, state id and the two comment flags are passed on; in any other
    /// mode the section ids are joined into one comma-separated string, e.g. [3, 7] becomes "3,7".
    /// </summary>
    public async Task<SectionFormEditorModel> GetFormEditorDataAsync(FormEditorContext context, CancellationToken cancellationToken)
    {
        if (context.Mode == FormEditorMode.State)
        {
            var model = await _stateFormEditorService
                .GetFormEditorDataAsync(context.ProcessId, context.StateId, context.ShowCommentForApproverInEditor, context.ShowCommentForRequesterInEditor, cancellationToken);

            return model;
        }
        else
        {
            var model = await _newTicketFormService.GetFormEditorDataAsync(string.Join(",", context.SectionIds), cancellationToken);
            return model;
        }
    }

    /// <summary>
    /// Builds the candidate list in three steps: suggested columns sorted by title, then custom
    /// columns sorted on their own, then exclusion and search filtering, capped at 100 results.
    /// </summary>
    public async Task<IEnumerable<ColumnModel>> FindColumnsAsync(string searchQuery, FormEditorContext context, IEnumerable<int> excludeColumnIds, CancellationToken cancellationToken)
    {
        List<ColumnModel> model;
        bool? isNameShown = null;
        if (context.Mode == FormEditorMode.State)
        {
            // Quoted, comma-separated column names handed to the repository as a single text
            // argument; State mode passes only these two.
            var columns = "'Impact', 'Urgency'";
            var newTicketColumns = await _formEditorRepository.SuggestTicketTypeColumnsAsync(context.ProcessId, columns, cancellationToken);
            model = newTicketColumns.OrderBy(x => x.Title).ToList();
            isNameShown = true;
        }
        else
        {
            // 'Objects' is added to the list only when ActivationHelper.IsAmActivated is true; the
            // concatenation gives "... 'Urgency' , 'Objects'".
            var columns = "'sHdTicket', 'liHdTicketSlaId', '@Attachments', '@Description', 'Impact', 'Urgency' " +
                            (ActivationHelper.IsAmActivated ? ", 'Objects'" : string.Empty);

            var results = new List<ColumnModel>();
            // Each process id found for the sections is queried separately, so the same column can
            // come back more than once.
            foreach (var sectionId in _processesService.GetBySectionIds(context.SectionIds))
            {
                var newTicketColumns = await _formEditorRepository.SuggestTicketTypeColumnsAsync(sectionId, columns, cancellationToken);
                results.AddRange(newTicketColumns);
            }
            // DistinctBy keeps the first occurrence of each column Id before sorting by title.
            model = results.DistinctBy(x => x.Id).OrderBy(x => x.Title).ToList();
        }

        var excludedSet = new HashSet<int>(excludeColumnIds);
        // Custom columns are looked up using the ids of the suggestions, marked OnlyFormColumn and
        // sorted separately, so they form a second sorted block after the suggestions instead of
        // being mixed into them.
        var customTicketColumns = _customColumnsService.GetAllTicketCustomColumns(model.Select(x => x.Id).ToList())
            .Select(c =>
            {
                var vm = FormEditorMapper.ToColumnModel(c);
                vm.Type = ColumnType.OnlyFormColumn;
                return vm;
            }).OrderBy(x => x.Title);

        model.AddRange(customTicketColumns); //because of the order of the columns, we add it here again.. otherwis the ordering is affected
        // Exclusion runs after the merge, so excluded ids are dropped from both the suggestions
        // and the custom columns.
        model = model.Where(x => !excludedSet.Contains(x.Id)).ToList();

        // isNameShown is set only in State mode, so only then is IsNameShown forced to true on
        // every column; otherwise the mapped values stay as they are.
        if (isNameShown != null)
        {
            model = model.Select(c => 
            {
                c.IsNameShown = isNameShown.Value; 
                return c;
            }).ToList();
        }

        // Matching ignores diacritics and case on both sides, and a null search query is treated
        // as an empty string.
        return model.Where(x => x.Title.StripDiacritics().ContainsIgnoreCase((searchQuery ?? string.Empty).StripDiacritics())).Take(100).ToList();
    }

    /// <summary>
    /// Orders are renumbered before the mode decides which service saves the form, so both services
    /// receive the same dense numbering.
    /// </summary>
    public async Task UpdateFormAsync(SectionFormEditorModel model, CancellationToken cancellationToken)
    {
        NormalizeFormItemOrders(model.FormItems);

        if (model.Mode == FormEditorMode.State)
            await _stateFormEditorService.UpdateFormAsync(model, cancellationToken);
        else
            await _newTicketFormService.UpdateFormAsync(model, cancellationToken);
    }

    public async Task<SectionJavascriptModel> GetJavascriptAsync(int? sectionId, int? statusId, CancellationToken cancellationToken)
    {
        var model = await _javascriptRepository.GetAsync(sectionId, statusId, cancellationToken);

        return model;
    }

    /// <summary>
    /// A null, zero or negative section or status id is stored as null, because a lifted comparison
    /// such as null &gt; 0 is false.
    /// </summary>
    public async Task<int> SaveJavascriptAsync(int id, string code, int? sectionId, int? statusId, CancellationToken cancellationToken)
    {
        var js = new FormScriptExtension
        {
            id = id,
            Javascript = code,
            SectionId = sectionId > 0 ? sectionId : null,
            StatusId = statusId > 0 ? statusId : null
        };

        var parameters = js;

        // An id of 0 means a new script: the repository insert supplies the id that is returned;
        // otherwise the given id is updated and returned unchanged.
        if (id == 0)
        {
            id = await _javascriptRepository.InsertAsync(parameters, cancellationToken);
        }
        else
        {
            await _javascriptRepository.UpdateAsync(parameters, cancellationToken);
        }

        return id;
    }

    /// <summary>
    /// When sectionIds is non-empty, the repository result replaces the whole list and discards
    /// processId; a null result passes null on to AddColumnToProcessAsync.
    /// </summary>
    public async Task AddColumnToProcessAsync(int fieldId, int? processId, List<int> sectionIds, CancellationToken cancellationToken)
    {
        var processIds = new List<int>();

        if (processId.HasValue)
        {
            processIds.Add(processId.Value);
        }

        if (sectionIds.Count > 0)
        {
            var result = await _formEditorRepository.GetProcessIdWithNoColumnAsync(fieldId, sectionIds, cancellationToken);
            processIds = result?.ToList();
        }

        await _formEditorRepository.AddColumnToProcessAsync(fieldId, processIds, cancellationToken);
    }

    /// <summary>
    /// Returns an empty string when the section is not found.
    /// </summary>
    public string BuildFilledFormTable(int sectionId, IEnumerable<NewTicketFormSectionModel> sections, int? localeId = null, StandardColumnValues standardValues = null)
    {
        var section = tHdSection.Get(sectionId, false);
        if (section is null) return string.Empty;

        // The locale falls back in order: the explicit argument, then the section's default
        // language, then the database default locale.
        var resolvedLocaleId = localeId ?? section.DefaultLanguageId ?? tLocale.GetDefaultDbLocaleId();

        var builtSections = sections
            .Select(s => (Section: s, Rows: (IReadOnlyList<FilledFormRow>)BuildRows(s, resolvedLocaleId, section.DefaultTimeZone, standardValues, section.ObjectsFieldName)))
            .ToList();

        return RenderTableString(builtSections);
    }

    /// <summary>
    /// Only User-type form columns become rows, and columns whose value resolves to null or empty
    /// are left out.
    /// </summary>
    private IReadOnlyList<FilledFormRow> BuildRows(NewTicketFormSectionModel section, int localeId, string defaultTimeZone, StandardColumnValues standardValues, string objectsFieldName = null)
    {
        var rows = new List<FilledFormRow>();

        foreach (var column in section.Columns.Where(c => c.ColumnType == tHdSection.FormColumnType.User))
        {
            string value;

            // Custom-table values are HTML-encoded before line endings are turned into <br />, so
            // the inserted tags stay markup while the user text stays escaped.
            if (column.DbColumn?.sTable == "tHdTicketCust" && column.Custom != null)
            {
                value = HttpUtility.HtmlEncode(FormatCustomColumnValue(column.Custom, localeId, defaultTimeZone));
                if (!string.IsNullOrEmpty(value) && column.DbColumn.Multiline)
                    value = value.ReplaceLineEndings("<br />");
            }
            else
            {
                // Values of standard columns come back already encoded, or as ready-made markup
                // for Objects.
                value = ResolveStandardColumnHtml(standardValues, column, localeId);
            }

            if (string.IsNullOrEmpty(value)) continue;

            // The Objects column uses the section's ObjectsFieldName as its title when one is set;
            // every other column title is resolved by ResolveTitle.
            var isObjectsColumn = column.DbColumn?.sTable == "tHdTicket" && column.DbColumn?.sColumn == "Objects";
            var title = isObjectsColumn && !string.IsNullOrEmpty(objectsFieldName)
                ? objectsFieldName
                : ResolveTitle(column, localeId);

            rows.Add(new FilledFormRow(HttpUtility.HtmlEncode(title), value));
        }

        return rows;
    }

    /// <summary>
    /// Returns null when no standard values are given, when the column is not in tHdTicket, or when
    /// its name is not one of the handled cases, and BuildRows then skips the row.
    /// </summary>
    private string ResolveStandardColumnHtml(StandardColumnValues values, NewTicketFormColumnExtended column, int localeId)
    {
        if (values is null || column.DbColumn?.sTable != "tHdTicket")
            return null;

        string plain = null;
        string htmlOnly = null;

        switch (column.DbColumn.sColumn)
        {
            case "RequestedForPersonId":
                if (values.RequestedForPersonId.HasValue)
                    plain = tPerson.Get(values.RequestedForPersonId.Value)?.sPerson;
                break;
            case "Objects":
                htmlOnly = FormatObjects(values.Objects);
                break;
            case "Priority":
                plain = FormatColumnOption("Priority", values.PriorityId, localeId);
                break;
            case "Impact":
                plain = FormatColumnOption("Impact", values.ImpactId, localeId);
                break;
            case "Urgency":
                plain = FormatColumnOption("Urgency", values.UrgencyId, localeId);
                break;
            case "liHdTicketSlaId":
                if (values.SlaId.HasValue)
                    plain = tSla.Get(values.SlaId.Value)?.LocalizedSla;
                break;
            case "iHdTicketSolverOrder":
                plain = values.SolverOrder?.ToString();
                break;
            case "sHdTicketGroup":
                plain = values.Group;
                break;
            case "RelatedAccountId":
                plain = tAccount.GetName(values.RelatedAccountId);
                break;
            case "sHdTicketDeviceCode":
                plain = values.DeviceCode;
                break;
            case "InternalTarget":
                plain = values.InternalTargetName;
                break;
        }

        // Plain text is encoded here, while Objects markup is returned as it is, since
        // FormatObjects encodes each name itself and inserts <br /> tags.
        return plain != null ? HttpUtility.HtmlEncode(plain) : htmlOnly;
    }

    /// <summary>
    /// Empty entries are skipped and int.Parse throws on any non-numeric id. Only the first five
    /// names are fetched: "1,2,3,4,5,6,7" gives five names joined by ", &lt;br /&gt;" followed by
    /// ", " and Localization.Dots; exactly five ids gives no dots.
    /// </summary>
    private static string FormatObjects(string objectsCsv)
    {
        if (string.IsNullOrEmpty(objectsCsv)) return string.Empty;

        var ids = objectsCsv.Split(',')
            .Where(x => !string.IsNullOrEmpty(x))
            .Select(int.Parse)
            .ToList();

        var body = string.Join(", <br />", tblNode.GetNodesNames(ids.Take(5)).Select(HttpUtility.HtmlEncode));
        return ids.Count > 5 ? $"{body}, {Localization.Dots}" : body;
    }

    /// <summary>
    /// The id is looked up among the localized values of the tHdTicket column with the given name;
    /// a missing id or an unmatched value yields null.
    /// </summary>
    private static string FormatColumnOption(string columnName, int? valueId, int localeId)
    {
        if (!valueId.HasValue) return null;

        var values = tColumn.LocalizedValues(tColumn.GetId(columnName, "tHdTicket"), localeId);
        return values.FirstOrDefault(x => x.iColumnValueId == valueId.Value)?.LocalizedColumnValueShort;
    }

    /// <summary>
    /// A positive ColumnId uses the localized column name; otherwise the form item's own title is
    /// used, falling back to the database column title when that is empty.
    /// </summary>
    private static string ResolveTitle(NewTicketFormColumnExtended column, int localeId)
    {
        if (column.ColumnId > 0)
            return tColumn.LocalizedColumnName(column.ColumnId, localeId);

        return string.IsNullOrEmpty(column.Title) ? column.DbColumn?.sTitle : column.Title;
    }

    /// <summary>
    /// The opening tag appends the configured ServiceDesk_HtmlStyle to the table's inline style.
    /// </summary>
    private string RenderTableString(IEnumerable<(NewTicketFormSectionModel Section, IReadOnlyList<FilledFormRow> Rows)> sections)
    {
        var table = new StringBuilder();
        table.Append(
            $@"<table class=""ticket-table"" cellspacing=""0"" style=""table-layout: auto; border: none; border-spacing: 0; {_propertyRepository.ServiceDesk_HtmlStyle.Value}""><tbody>");

        var renderedSectionCount = 0;

        foreach (var (section, rows) in sections)
        {
            // Sections without rows are skipped completely, so they get neither a heading nor a
            // spacer.
            if (rows.Count == 0) continue;

            // A blank spacer row separates sections and is written only before the second and
            // later rendered sections.
            if (renderedSectionCount > 0) table.Append("<tr><td>&nbsp;</td><td></td></tr>");

            // The section heading is written only for non-static sections that contain at least
            // one column other than @Description and @Attachments.
            if (!section.StaticColumns && section.Columns.Any(x => !(new[] { "@Description", "@Attachments" }).Contains(x.DbColumn.sColumn)))
            {
                ActTableHelper.AddSectionNameWithStyle(table, section.Name, 0);
            }

            renderedSectionCount++;

            // rowIndex is passed by reference so the helper can advance it across the section's
            // rows; it starts again at 0 for each section.
            var rowIndex = 0;
            foreach (var row in rows)
                ActTableHelper.AddToMessageWithStyle(table, row.HtmlTitle, row.HtmlValue, rows.Count, ref rowIndex);
        }

        table.Append("</tbody></table>");
        // If no section had rows, the markup built so far is discarded and an empty string is
        // returned.
        return renderedSectionCount > 0 ? table.ToString() : string.Empty;
    }

    /// <summary>
    /// Every entry in column.Values overwrites userValue, so the last value in the list decides the
    /// text that is returned.
    /// </summary>
    private string FormatCustomColumnValue(CustomColumns column, int localeId, string defaultTimeZone)
    {
        object userValue = null;

        foreach (var value in column.Values)
        {
            if (value is TicketRelatedAccountColumnValue ar)
            {
                userValue = ar.stringValue;
            }
            else if (value is DeviceColumnValue col)
            {
                userValue = col.stringValue;
            }
            else if (value is ColumnValueWithCustom)
            {
                userValue = (value as ColumnValueWithCustom).DisplayValueLocalized(localeId);
            }
            else if (value != null)
            {
                if (value.Value != null)
                {
                    // Date-only columns use the short date pattern "d" of the current culture,
                    // while other DateTime values are converted to the user's local time or to the
                    // section's time zone.
                    if (value.Column?.DbType == SqlDbType.Date)
                    {
                        userValue = ((DateTime)value.Value).ToString("d");
                    }
                    else
                    {
                        switch (value.Value)
                        {
                            case DateTime d:
                                userValue = string.IsNullOrEmpty(defaultTimeZone) ? d.ToUserLocal().ToString() : d.ToSpecificTimeZone(defaultTimeZone).ToString();
                                break;
                            case double dv:
                                userValue = dv.ToLocalizedString(value.Column.Precision, localeId);
                                break;
                            default:
                                // For user-type columns an int value is shown as the person's
                                // name, or as empty when no person is found or the value is not an
                                // int.
                                if (value.Column.ColumnType == tColumn.ColumnTypeValue.User)
                                {
                                    userValue = value.Value is int intValue
                                                    ? (tPerson.Get(intValue) is not null ? tPerson.Get(intValue).sPerson : string.Empty)
                                                    : string.Empty;
                                }
                                else
                                {
                                    userValue = value.Value.ToString();
                                }
                                break;
                        }
                    }
                }
                else
                {
                    // A value object with a null Value gives an empty string, which the Bit check
                    // below turns into Localization.No.
                    userValue = "";
                }
            }

            // The Bit check runs after formatting: a string equal to "true" in any case, such as
            // "True" from bool.ToString, becomes Localization.Yes, and any other string becomes
            // Localization.No.
            if (value?.Column?.DbType == SqlDbType.Bit)
            {
                userValue = ((string)userValue).ToLower() == "true" ? Localization.Yes : Localization.No;
            }
        }

        // A result that is not a string becomes null through the as cast.
        return userValue as string;
    }

    /// <summary>
    /// sectionsIds is passed to the repository unchanged as a single string.
    /// </summary>
    public async Task<bool> CanBeColumnEditedAsync(int columnId, String sectionsIds, CancellationToken cancellationToken)
    {
        var result = await _formEditorRepository.CanBeColumnEditedAsync(columnId, sectionsIds, cancellationToken);

        return result;
    }

    /// <summary>
    /// Returns null when no field has this id.
    /// </summary>
    public async Task<NewFieldEditModel> GetNewFieldByIdAsync(int id, CancellationToken cancellationToken)
    {
        var result = await _formEditorRepository.GetFieldByIdAsync(id, cancellationToken);

        var definition = result;
        if (definition == null) return null;

        definition.DbTypeName = definition.Type;

        // A null DbLength is treated as -1, which means maximum length. For example, 50 gives
        // Length 50 and MaximumLength false, while null gives Length null and MaximumLength true.
        // A value of 0 gives null and false.
        var len = definition.DbLength ?? -1;
        definition.Length = len > 0 ? len : (int?)null;
        definition.MaximumLength = len == -1;


        var model = new NewFieldEditModel {
            iColumnId = definition.iColumnId,
            sTitle = definition.sTitle,
            mDescription = definition.mDescription,
            Multiline = definition.Multiline,
            bUseColumnValue = definition.bUseColumnValue,
            IsBit = definition.DbType == SqlDbType.Bit,
            Localize = definition.Localize,
            AllowDifferentValues = definition.DbType == SqlDbType.NVarChar && definition.bUseColumnValue,
            TypeName = NewFieldEditModel.ToUserFriendlyType(definition.Type, definition.DbType, definition.bUseColumnValue)
                .ToString(),
            RoleId = definition.RoleId,
            Precision = definition.Precision
        };

        // Option values are loaded only for fields that use column values.
        if (model.bUseColumnValue)
        {
            model.ColumnValues = await _formEditorRepository.GetColumnValuesByFieldIdAsync(model.iColumnId, cancellationToken);
        }

        return model;
    }

    /// <summary>
    /// Submitted options are matched to existing ones by iColumnValueId. Matches are updated and
    /// removed from existingColumns, which mutates the caller's list. Options without a match are
    /// created for this field. Whatever is left in existingColumns afterwards is deleted.
    /// </summary>
    public async Task CreateOrUpdateColumnValuesAsync(NewFieldEditModel model, List<NewFieldColumnValues> existingColumns, CancellationToken cancellationToken)
    {
        try
        {
            // TypeNameHandling.None keeps the JSON from choosing which .NET types are created.
            var submitted = JsonConvert.DeserializeObject<List<NewFieldColumnValues>>(
                model.ColumnValuesString,
                new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None });

            model.ColumnValues = submitted;

            // Orders are numbered from 1 in the order the options were submitted, e.g. three
            // options get 1, 2 and 3.
            var nOrder = 1;
            foreach (var col in submitted)
            {
                var existingCol = existingColumns.FirstOrDefault(x => x.iColumnValueId == col.iColumnValueId);
                if (existingCol != null)
                {
                    // The submitted text is written to both the full and the short value.
                    existingCol.mColumnValue = existingCol.ColumnValueShort = col.mColumnValue;
                    existingCol.nOrder = nOrder;
                    existingCol.CreateOrUpdate(false);
                    existingColumns.Remove(existingCol);
                }
                else
                {
                    col.liColumnId = model.iColumnId;
                    col.ColumnValueShort = col.mColumnValue;
                    col.nOrder = nOrder;
                    col.CreateOrUpdate(false);
                }
                nOrder++;
            }

            foreach (var col in existingColumns)
            {
                await _apiColumnValueService.DeleteColumnValueAsync(col.liColumnId, col.iColumnValueId, cancellationToken);
            }
        }
        catch (Exception)
        {
            model.ColumnValues = new List<NewFieldColumnValues>();
            throw;
        }
    }

    /// <summary>
    /// The repository result is passed through unchanged.
    /// </summary>
    public async Task<IEnumerable<NewFieldColumnValues>> GetColumnValuesByFieldIdAsync(int fieldId, CancellationToken cancellationToken)
    {
        var result = await _formEditorRepository.GetColumnValuesByFieldIdAsync(fieldId, cancellationToken);

        return result;
    }

    /// <summary>
    /// Turns orders into dense zero-based ranks while keeping ties: orders [10, 3, 10, 7] give
    /// distinct sorted [3, 7, 10] and become [2, 0, 2, 1].
    /// </summary>
    private void NormalizeFormItemOrders(List<ItemModel> items)
    {
        if (items == null || items.Count == 0) return;

        var sorted = items.Select(i => i.Order).Distinct().OrderBy(o => o).ToList();
        var remap = new Dictionary<int, int>();
        for (var idx = 0; idx < sorted.Count; idx++) remap[sorted[idx]] = idx;

        foreach (var item in items) item.Order = remap[item.Order];
    }
}
