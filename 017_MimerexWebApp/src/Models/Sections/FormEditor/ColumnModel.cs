/*
 * Describes one column item in a section form editor. The column is identified by TableName plus
 * ColumnName, and several values are computed from them on each read: ColSpan from Multiline and
 * the name, Variable as a wrapped placeholder, and SpecificColumnType as the column's kind.
 * IsStatic relies on that kind. GetColumnFromNewField turns a new-field edit model into a
 * form-only column. The copy constructor carries over only a few fields. ToStringAddition appends
 * a localized suffix for system or mandatory columns.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Mimerex.API.SD.Model;
using Mimerex.API.Utils;
using Mimerex.WebApp.Models.Admin.FormEditor;
using Mimerex.WebApp.Models.Database;
using static Mimerex.WebApp.Models.Database.tblDict;
using Mimerex.WebApp.Models.Sections.FormEditor;
using Mimerex.WebApp.Resources;
using Newtonsoft.Json;

namespace Mimerex.WebApp.Models.Sections.FormEditor;

public class ColumnModel : ItemModel
{
    public List<SuggestDictModel> ObjectClassesSuggests { get; set; } = [];

    public int Order { get; set; }

    public bool UseColumnValue { get; set; }

    public string DataType { get; set; }

    public bool Multiline { get; set; }

    public int? Column { get; set; }

    public int ColSpan
    {
        // Rebuilt on every read from a temporary tColumn, so it follows Multiline and ColumnName;
        // assigned values are discarded.
        get => NewTicketFormColumnExtended.CalculateColSpan(new tColumn { Multiline = Multiline, sColumn = ColumnName });
        set { } // must be present to be able to serialize
    }
    public string Title { get; set; }

    public int Id { get; set; }

    public string ColumnName { get; set; }

    public string TableName { get; set; }

    public bool IsNameShown { get; set; }

    public int RoleId { get; set; }

    public bool Required { get; set; }

    /// <summary>
    /// Any item that is not a ColumnModel gives false; only the request-name and requested-for
    /// kinds give true.
    /// </summary>
    public static bool IsStatic(ItemModel model) => model is ColumnModel cm && cm.SpecificColumnType is SpecificColumnType.RequestName or SpecificColumnType.RequestedFor;

    /// <summary>
    /// Only tHdTicketCust columns are table-qualified: table tHdTicketCust with column Foo wraps
    /// "tHdTicketCust.Foo", while a tHdTicket column wraps just its name. The comparison is ordinal
    /// and case-sensitive, and a null TableName counts as not custom.
    /// </summary>
    public string Variable => "tHdTicketCust".Equals(TableName) ? (TableName + "." + ColumnName).Wrap() : ColumnName.Wrap();

    public ColumnType Type { get; set; }

    public SpecificColumnType SpecificColumnType
    {
        get
        {
            // Keys are matched as exact, case-sensitive strings. For example, "tHdTicket.SLAName"
            // and "tHdTicket.liHdTicketSlaId" both give SLA, both comment columns give Comment,
            // and any unlisted or null-table combination gives Common.
            return (TableName + "." + ColumnName) switch
            {
                "tHdTicket.Objects" => SpecificColumnType.Objects,
                "tHdTicket.RequestedForPersonId" => SpecificColumnType.RequestedFor,
                "tHdTicket.sHdTicket" => SpecificColumnType.RequestName,
                "tHdTicket.SLAName" or "tHdTicket.liHdTicketSlaId" => SpecificColumnType.SLA,
                "tHdTicket.@CommentForApprover" => SpecificColumnType.Comment,
                "tHdTicket.@CommentForRequester" => SpecificColumnType.Comment,
                "tHdTicket.@Description" => SpecificColumnType.TicketDescription,
                _ => SpecificColumnType.Common,
            };
        }
    }

    public ColumnModel() { }

    /// <summary>
    /// Copies only Id, Title, Order and Type. The copy's TableName and ColumnName stay null, so its
    /// SpecificColumnType is Common and its ColSpan is computed from empty values.
    /// </summary>
    public ColumnModel(ColumnModel other)
    {
        Id = other.Id;
        Title = other.Title;
        Order = other.Order;
        Type = other.Type;
    }

    /// <summary>
    /// For a NewFieldEditModel, sTable is always tHdTicketCust, so the result's Variable is
    /// table-qualified. DataType receives the lower-cased type name.
    /// </summary>
    public static ColumnModel GetColumnFromNewField(NewFieldEditModel model)
    {
        var column = new ColumnModel()
        {
            Id = model.iColumnId,
            ColumnName = model.sColumn.ToDbColumnName(),
            TableName = model.sTable,
            DataType = model.DbTypeName,
            UseColumnValue = model.bUseColumnValue,
            Multiline = model.Multiline,
            Title = model.sTitle,
            Type = ColumnType.OnlyFormColumn,
        };
        return column;
    }

    /// <summary>
    /// Returns Title unchanged, which may be null.
    /// </summary>
    public override string ToString() => Title;

    /// <summary>
    /// Metoda vrací "(Systémový)" pro systémový sloupec, "(Povinný)" pro povinný systémový sloupce,
    /// pokud sloupec není systémový, vrací prázdný řetězec
    /// </summary>
    /// <returns>Řetězec</returns>
    public string ToStringAddition()
    {
        var addition = "";
        // The suffix starts with a space so it can be appended directly to the title, as in Title
        // + ToStringAddition().
        switch (this.Type)
        {
            case ColumnType.System:
                addition = " (" + Localization.SystemColumn + ")";
                break;
            case ColumnType.Mandatory:
                addition = " (" + Localization.MandatoryColumn + ")";
                break;
        }
        return addition;
    }
}
