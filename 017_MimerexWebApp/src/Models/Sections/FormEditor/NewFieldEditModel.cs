/*
 * Edit model for a new custom ticket field whose type the user picks by friendly name. DbType maps
 * that name, with the IsBit and AllowDifferentValues flags, to a SQL type. ToUserFriendlyType maps
 * a stored SQL type back to a friendly type. The table is fixed to tHdTicketCust and the column
 * name is read from the title. Length and MaximumLength come from the type and from Multiline.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.CustomItems;
using Mimerex.WebApp.Models.Sections.FormEditor;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mimerex.WebApp.Models.Sections.FormEditor;

public class NewFieldEditModel : CustomItemEditModel
{
    [Display(Name = "FieldType", ResourceType = typeof(Localization))]
    public string TypeName { get; set; }

    public IEnumerable<SelectListItem> TypeList
    {
        get
        {
            // A new list is built on each read. Selected needs an exact, case-sensitive match of
            // the enum name against TypeName.
            var items = new List<SelectListItem>()
            {
                new() { Text = Localization.Date, Value = FieldTypes.Date.ToString(), Selected = FieldTypes.Date.ToString() == this.TypeName },
                new() { Text = Localization.DateTime, Value = FieldTypes.DateTime.ToString(), Selected = FieldTypes.DateTime.ToString() == this.TypeName },
                new() { Text = Localization.Number, Value = FieldTypes.Float.ToString(), Selected = FieldTypes.Float.ToString() == this.TypeName },
                new() { Text = Localization.NumericIdentifier, Value = FieldTypes.Int.ToString(), Selected = FieldTypes.Int.ToString() == this.TypeName },
                new() { Text = Localization.Choice, Value = FieldTypes.Choice.ToString(), Selected = FieldTypes.Choice.ToString() == this.TypeName },
                new() { Text = Localization.Text, Value = FieldTypes.Text.ToString(), Selected = FieldTypes.Text.ToString() == this.TypeName },
                new() { Text = Localization.User, Value = FieldTypes.User.ToString(), Selected = FieldTypes.User.ToString() == this.TypeName },
            };
            // Sorted by the localized text, so the order shown can change with the UI language.
            return items.OrderBy(x => x.Text).ToList();
        }
    }

    public bool AllowDifferentValues { get; set; }

    public bool IsBit { get; set; } = true;

    public override SqlDbType DbType
    {
        get
        {
            // Parsing ignores case. A failed or null parse leaves fieldType at the default value
            // of FieldTypes, which the switch then maps like any other value.
            Enum.TryParse(TypeName, true, out FieldTypes fieldType);

            // For Choice, IsBit (true by default) gives Bit. With IsBit false,
            // AllowDifferentValues gives NVarChar, and otherwise Int.
            return fieldType switch
            {
                FieldTypes.Text => SqlDbType.NVarChar,
                FieldTypes.Int => SqlDbType.Int,
                FieldTypes.Float => SqlDbType.Float,
                FieldTypes.DateTime => SqlDbType.DateTime,
                FieldTypes.Date => SqlDbType.Date,
                FieldTypes.Choice => IsBit ? SqlDbType.Bit : (AllowDifferentValues ? SqlDbType.NVarChar : SqlDbType.Int),
                FieldTypes.User => SqlDbType.Int,
                _ => SqlDbType.NVarChar
            };
        }
    }

    /// <summary>
    /// Not an exact inverse of DbType: Bit and any unlisted SQL type give Choice. typeFromDb
    /// matters only for Int, where "user" gives User, and otherwise useColumnValue chooses Choice
    /// over Int.
    /// </summary>
    public static FieldTypes ToUserFriendlyType(string typeFromDb, SqlDbType type, bool useColumnValue)
    {
        return type switch
        {
            SqlDbType.NVarChar => useColumnValue ? FieldTypes.Choice : FieldTypes.Text,
            SqlDbType.Bit => FieldTypes.Choice,
            SqlDbType.Int => typeFromDb == "user" ? FieldTypes.User : (!useColumnValue ? FieldTypes.Int : FieldTypes.Choice),
            SqlDbType.Float => FieldTypes.Float,
            SqlDbType.DateTime => FieldTypes.DateTime,
            SqlDbType.Date => FieldTypes.Date,
            _ => FieldTypes.Choice
        };
    }

    public override string sTable => "tHdTicketCust";
    /// <summary>
    /// Reads sTitle but writes base.sColumn, so a value set here is not what the getter later
    /// returns.
    /// </summary>
    public override string sColumn
    {
        get => this.sTitle;
        set => base.sColumn = value;
    }

    /// <summary>
    /// A null TypeName throws NullReferenceException.
    /// </summary>
    public override string DbTypeName => TypeName.ToLower();

    public override bool MaximumLength => Multiline;

    public override int? Length
    {
        get
        {
            // Parses the inherited Type property, not TypeName. Text or Choice give 256; every
            // other value gives null.
            Enum.TryParse(Type, true, out FieldTypes fieldType);

            return fieldType is FieldTypes.Text or FieldTypes.Choice ? 256 : null;
        }
    }

    public IEnumerable<NewFieldColumnValues> ColumnValues { get; set; } = [];
    public string ColumnValuesString { get; set; }

    /// <summary>
    /// True when there are at most 100 values and none has a ParentValue; an empty list qualifies.
    /// </summary>
    public bool ShowDragAndDropEditor => ColumnValues.Count() <= 100 && ColumnValues.All(x => !x.ParentValue.HasValue);
}
