/*
 * Holds one property value of a node while it is edited, together with the metadata of its
 * property kind. The `Value` property is the typed entry point. It switches on `KindDataTypeId`
 * and reads or writes exactly one of four backing fields: `StringValue`, `DoubleValue`,
 * `DateTimeValue` or `NodeIdValue`. `LoadValues` fills the typed fields from a raw `StringValue`,
 * so for dates and numbers it must run after `StringValue` and `KindDataTypeId` are set. `Values`
 * builds the dropdown of allowed texts, and `GetInitialValues` turns a comma-separated id list
 * into suggestion rows.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using Mimerex.API.AM;
using Mimerex.API.AM.Model;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mimerex.WebApp.ViewModels.AM.Object;

public class EditPropertyValueViewModel
{
    public int NodeId { get; set; }

    public string ColumnName { get; set; }

    /// <summary>
    /// A null `KindCode` becomes 0.
    /// </summary>
    public int KindCodeInt => this.KindCode ?? 0;

    public string Name { get; set; }

    public string StringValue { get; set; }

    public bool IsDate => this.KindDataTypeId == (int)KindDataType.DataTypeId.Date;

    public bool IsNumber => this.KindDataTypeId == (int)KindDataType.DataTypeId.Number;

    public CustomDateTimeModel DateTimeValue { get; set; }

    public double? DoubleValue { get; set; }

    public int? NodeIdValue { get; set; }

    public int? ParentNodeId { get; set; }

    public bool Detected { get; set; }

    public bool FromAd { get; set; }

    public bool CanModify { get; set; }

    public string AutoActionErrorMessage { get; set; }

    public string CybersecurityErrorMessage { get; set; }

    /// <summary>
    /// Rebuilt on every read, so each access queries `ObjectProperty.GetPosibleValues` again. When
    /// `KindId` is 0 or negative the list is empty.
    /// </summary>
    public IEnumerable<SelectListItem> Values
    {
        get
        {
            var selectItems = new List<SelectListItem>();

            // The lookup is scoped by this model's node, kind, value kind, global scope and
            // column.
            var prop = new Property()
            {
                ObjectId = this.NodeId,
                KindId = this.KindId,
                ValueKindId = this.ValueKindId,
                HasGlobalScope = this.GlobalScope,
                ColumnName = this.ColumnName
            };

            if (this.KindId > 0)
            {
                var posibleItems = ObjectProperty.GetPosibleValues(prop);
                // Text and value are both the stored text. An item is preselected only when it
                // equals `StringValue` exactly, case included.
                foreach (var item in posibleItems)
                {
                    selectItems.Add(new SelectListItem()
                    {
                        Text = item.txtValue,
                        Value = item.txtValue,
                        Selected = this.StringValue == item.txtValue
                    });
                }
            }

            return selectItems;
        }
    }

    public bool GlobalScope { get; set; }

    public int KindId { get; set; }

    public int KindDataTypeId { get; set; }

    public bool SelectOnly { get; set; }

    public bool Unique { get; set; }

    public int? ValueKindId { get; set; }

    public int? KindCode { get; set; }

    public bool? Inherit { get; set; }

    public bool Mandatory { get; set; }

    public bool MandatoryForAll { get; set; }

    public bool IsTemplate { get; set; }

    public bool IsPresentOnAllObjects { get; set; } = true;

    public string ObjectIds { get; set; }

    public string SelectedObjectIds { get; set; }

    public string PropertyIds { get; set; }

    public bool HasMultipleProperties { get; set; }

    public bool IsEdit { get; set; }

    public bool IsMultiselect { get; set; }

    public int? Precision { get; set; }

    /// <summary>
    /// Both accessors depend on `KindDataTypeId`, so it must be set before `Value` is assigned.
    /// With any other data type the setter stores nothing and the getter returns null.
    /// </summary>
    public object Value
    {
        set
        {
            switch (this.KindDataTypeId)
            {
                case (int)KindDataType.DataTypeId.Text:
                    this.StringValue = value as string;
                    break;
                case (int)KindDataType.DataTypeId.Number:
                {
                    // Text is parsed in the current person's locale. For example, "1,5" gives 1.5
                    // where the comma is the decimal separator. Unparsable text clears
                    // `DoubleValue`.
                    if (double.TryParse(value as string, NumberStyles.Number,
                            CultureInfo.GetCultureInfo(PersonPrincipal.CurrentPerson.LocaleId()), out var valueDbl))
                    {
                        this.DoubleValue = valueDbl;
                    }
                    else
                    {
                        // A non-string value is unboxed as `double?`, so it must be a double or
                        // null.
                        this.DoubleValue = value is string ? null : (double?)value;
                    }
                }
                    break;
                case (int)KindDataType.DataTypeId.Date:
                {
                    // Only a real `DateTime` is taken; any other input leaves `DateTimeValue`
                    // unchanged.
                    if (value is DateTime date)
                    {
                        this.DateTimeValue = new CustomDateTimeModel(date, false, true);
                    }
                }
                    break;
                case (int)KindDataType.DataTypeId.User:
                {
                    // Text such as "42" gives id 42 and non-numeric text clears the id. A
                    // non-string value is unboxed as `int?`.
                    if (value is string { } stringValue && int.TryParse(stringValue, out var idValue))
                    {
                        this.NodeIdValue = idValue;
                    }
                    else
                    {
                        this.NodeIdValue = value is string ? null : (int?)value;
                    }
                }
                    break;
            }
        }
        get
        {
            switch (this.KindDataTypeId)
            {
                case (int)KindDataType.DataTypeId.Text:
                    return this.StringValue;
                case (int)KindDataType.DataTypeId.Number:
                    return this.DoubleValue;
                case (int)KindDataType.DataTypeId.Date:
                    return this.DateTimeValue;
                case (int)KindDataType.DataTypeId.User:
                    return this.NodeIdValue;
                default: return null;
            }
        }
    }

    [StringLength(255, ErrorMessageResourceName = "FieldLongerThan255", ErrorMessageResourceType = typeof(Localization))]
    public string CommentForRecipient { get; set; }

    public bool ShowCommentForRecipient { get; set; }

    public EditPropertyValueViewModel()
    {
    }

    /// <summary>
    /// Does nothing while `StringValue` is null. Text and user ids need no conversion.
    /// </summary>
    public void LoadValues()
    {
        if (this.StringValue != null)
        {
            switch (this.KindDataTypeId)
            {
                case (int)KindDataType.DataTypeId.Text:
                case (int)KindDataType.DataTypeId.User:
                    break;
                case (int)KindDataType.DataTypeId.Date:
                    // Parsed in the person's locale; a failed parse leaves `DateTimeValue` as it
                    // was.
                    if (DateTime.TryParse(this.StringValue, new CultureInfo(PersonPrincipal.CurrentPerson.LocaleId()), DateTimeStyles.None,
                            out var date))
                    {
                        this.DateTimeValue = new CustomDateTimeModel(date, false, true);
                    }
                    break;
                case (int)KindDataType.DataTypeId.Number:
                    // Unlike the `Value` setter, stored text is read with the invariant culture,
                    // for example "1234.5" gives 1234.5. Text that is not a number in that format
                    // throws.
                    this.DoubleValue = double.Parse(this.StringValue,
                        CultureInfo.InvariantCulture.NumberFormat);
                    break;
            }
        }
    }

    /// <summary>
    /// Produces one visible Result row per id yielded by `ToIntList`, in that order. Each row takes
    /// its name and data type from the definition returned by `GetById(id, 0)`.
    /// </summary>
    public static List<SuggestPropertyKindTemplateModel> GetInitialValues(string propertyIds, IPropertyDefinitionService propertyDefinitionService)
    {
        var ids = propertyIds.ToIntList(',');
        var values =  new List<SuggestPropertyKindTemplateModel>();
        foreach (var id in ids)
        {
            var prop = propertyDefinitionService.GetById(id, 0);
            values.Add(new SuggestPropertyKindTemplateModel()
            {
                Id = id,
                Name = prop.txtName,
                Visible = true,
                DataTypeId = prop.KindDataTypeId,
                RowType = SuggestionRowType.Result,
            });
        }

        return values;
    }
}
