/*
 * Extends a ticket-form column with editor data: title, database column, form column type, a
 * template value and a custom-column payload. Column span is derived from the database column
 * alone. PrepareCustomColumns fills the custom payload for columns stored in tHdTicketCust and
 * passes other columns through. Equality compares ColumnId only.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Sections.FormEditor;

namespace Mimerex.WebApp.Models.Admin.FormEditor;

public class NewTicketFormColumnExtended : NewTicketFormColumn, ItemModel
{
    /// <summary>
    /// Any sColumn listed here spans two columns in CalculateColSpan. The array is static and
    /// mutable, so a change affects every column.
    /// </summary>
    public static string[] UniqueColumnsName = { "sHdTicket", "@Description", "@Attachments", nameof(StandardColumnTypes.RequestedForPersonId) };

    public NewTicketFormColumnExtended() : base()
    {

    }

    public override int Order { get; set; }
    public override int? Column { get; set; }
    /// <summary>
    /// Recomputed from DbColumn on every read. The empty setter discards assignments, so the span
    /// cannot drift from the column definition.
    /// </summary>
    public int ColSpan
    {
        get => CalculateColSpan(DbColumn);
        set { }
    }
    public string Title { get; set; }
    public int Id { get; set; }
    public tColumn DbColumn { get; set; }
    public tHdSection.FormColumnType ColumnType { get; set; }
    public object ValueFromTemplate { get; set; }
    public CustomColumns Custom { get; set; }

    public static int CalculateColSpan(tColumn column) => (column?.sColumn, column?.Multiline) switch
    {
        var (name, _) when UniqueColumnsName.Contains(name) => 2,
        var (name, _) when name == "Objects" => 2,
        var (_, isMultiline) when isMultiline == true => 2,
        _ => 1
    };

    /// <summary>
    /// Builds a new list in the same order. The prepared entries are the same objects, changed in
    /// place by PrepareCustomColumn, not copies. DbColumn must be set on every column.
    /// </summary>
    public static IEnumerable<NewTicketFormColumnExtended> PrepareCustomColumns(int sectionId, IEnumerable<NewTicketFormColumnExtended> columns, string invalidFormat = "")
    {
        var result = new List<NewTicketFormColumnExtended>();

        foreach (var column in columns)
        {
            if (column.DbColumn.sTable == "tHdTicketCust")
            {
                result.Add(column.PrepareCustomColumn(sectionId, invalidFormat));
            }
            else
            {
                result.Add(column);
            }
        }

        return result;
    }

    public NewTicketFormColumnExtended PrepareCustomColumn(int sectionId, string invalidFormat)
    {
        // The template value becomes the initial value, with no original value, so the field is
        // rendered as new.
        var value = new ColumnValue
        {
            Column = DbColumn,
            OriginalValue = null,
            Required = Required,
            Value = ValueFromTemplate,
            ValueEnabled = true
        };

        // When the column uses column values, a ColumnValueWithCustom carrying the same data
        // replaces the plain value.
        if (DbColumn.bUseColumnValue)
        {
            value = new ColumnValueWithCustom
            {
                Column = DbColumn,
                OriginalValue = null,
                Required = Required,
                Value = ValueFromTemplate,
                ValueEnabled = true
            };
        }

        // An existing Custom is kept unchanged, and the value built above is then discarded. A new
        // payload targets tHdTicketCust for the current person and section.
        if (Custom == null)
        {
            Custom = new CustomColumns
            {
                Id = ColumnId,
                New = true,
                AllColumns = false,
                PersonId = PersonPrincipal.CurrentPersonId,
                ResolveState = false,
                SectionId = sectionId,
                InvalidFormat = invalidFormat,
                Table = "tHdTicketCust",
                Values = [value]
            };
        }

        return this;
    }

    public override bool Equals(object obj)
    {
        // Two columns are equal when their ColumnId matches, whatever their other properties hold.
        return obj is NewTicketFormColumnExtended value && value.ColumnId == ColumnId;
    }

    public override int GetHashCode() => base.GetHashCode();
}
