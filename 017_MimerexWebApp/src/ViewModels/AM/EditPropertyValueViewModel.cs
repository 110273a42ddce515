/*
 * Carries one property value being edited on one or more nodes. The value is kept in a typed slot
 * chosen by KindDataTypeId: text in StringValue, dates in DateTimeValue, numbers in DoubleValue
 * and users in NodeIdValue. Value reads and writes whichever slot matches the current type,
 * LoadValues converts a raw StringValue into the date or number slot, and Values lists the allowed
 * choices. KindDataTypeId must therefore be set before Value or LoadValues is used.
 * GetInitialValues separately builds suggestion rows from a list of property ids.
 */
using Mimerex.API.AM;
using Mimerex.API.AM.Model;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.ViewModels.Admin;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using tblKindValue = Mimerex.API.Common.Model.Database.tblKindValue;

namespace Mimerex.WebApp.ViewModels.AM
{
    public class EditPropertyValueViewModel
    {
        public int NodeId { get; set; }
        public string ColumnName { get; set; }
        /// <summary>
        /// A null KindCode reads as 0.
        /// </summary>
        public int KindCodeInt
        {
            get
            {
                return KindCode != null ? (int)KindCode : 0;
            }
        }
        public string Name { get; set; }
        public string StringValue { get; set; }
        /// <summary>
        /// IsDate and IsNumber compare against the same type ids that Value and LoadValues switch
        /// on.
        /// </summary>
        public bool IsDate { get { return KindDataTypeId == (int)KindDataType.DataTypeId.Date; } }
        public bool IsNumber { get { return KindDataTypeId == (int)KindDataType.DataTypeId.Number; } }
        public CustomDateTimeModel DateTimeValue { get; set; }
        public double? DoubleValue { get; set; }
        public int? NodeIdValue { get; set; }
        public int? ParentNodeId { get; set; }
        public bool Detected { get; set; }
        public bool FromAd { get; set; }
        public bool CanModify { get; set; }
        public string AutoActionErrorMessage { get; set; }
        public string CybersecurityErrorMessage { get; set; }
        public bool? Inherit { get; set; }
        public bool Mandatory { get; set; }
        public bool MandatoryForAll { get; set; }
        public bool IsTemplate { get; set; }
        public string ObjectIds { get; set; }
        public bool IsEdit { get; set; }
        public bool IsMultiselect { get; set; }
        public int? Precision { get; set; }

        /// <summary>
        /// Rebuilt on every read. When KindId is positive, it fetches the possible values for a
        /// Property built from this model's ids, column and scope, and uses each value's text as
        /// both label and value; otherwise the list is empty.
        /// </summary>
        public IEnumerable<Microsoft.AspNetCore.Mvc.Rendering.SelectListItem> Values
        {
            get
            {
                var res = new List<Microsoft.AspNetCore.Mvc.Rendering.SelectListItem>();
                var property = new Property
                {
                    ObjectId = NodeId,
                    KindId = KindId,
                    ValueKindId = ValueKindId,
                    HasGlobalScope = GlobalScope,
                    ColumnName = ColumnName
                };

                if (KindId > 0)
                {
                    var values = ObjectProperty.GetPosibleValues(property);
                    foreach (var value in values)
                    {
                        var item = new Microsoft.AspNetCore.Mvc.Rendering.SelectListItem
                        {
                            Text = value.txtValue,
                            Value = value.txtValue,
                            Selected = StringValue == value.txtValue
                        };
                        res.Add(item);
                    }
                }

                return res;
            }
        }
        public bool GlobalScope { get; set; }
        public int KindId { get; set; }
        public int KindDataTypeId { get; set; }
        public bool SelectOnly { get; set; }
        public bool IsPresentOnAllObjects { get; set; } = true;
        public int? ValueKindId { get; set; }
        public int? KindCode { get; set; }
        public string SelectedObjectIds { get; set; }
        public string PropertyIds { get; set; }
        public bool HasMultipleProperties { get; set; }
        public bool ShowCommentForRecipient { get; set; }
        [StringLength(255, ErrorMessageResourceName = "FieldLongerThan255", ErrorMessageResourceType = typeof(Resources.Localization))]
        public string CommentForRecipient { get; set; }

        /// <summary>
        /// For any type id other than Text, Date, Number and User, the getter returns null and the
        /// setter ignores the value.
        /// </summary>
        public object Value
        {
            get
            {
                switch ((KindDataType.DataTypeId)KindDataTypeId)
                {
                    case KindDataType.DataTypeId.Text:
                        return StringValue;
                    case KindDataType.DataTypeId.Date:
                        return DateTimeValue;
                    case KindDataType.DataTypeId.Number:
                        return DoubleValue;
                    case KindDataType.DataTypeId.User:
                        return NodeIdValue;
                    default:
                        return null;
                }
            }
            set
            {
                switch ((KindDataType.DataTypeId)KindDataTypeId)
                {
                    case KindDataType.DataTypeId.Text:
                        StringValue = value as string;
                        break;
                    case KindDataType.DataTypeId.Date:
                        // Only an actual DateTime is stored; strings and other values leave
                        // DateTimeValue unchanged.
                        if (value is DateTime)
                            DateTimeValue = new CustomDateTimeModel(value as DateTime?);
                        break;
                    case KindDataType.DataTypeId.Number:
                        //Convert accordingly to current language
                        double tempValue;
                        // Strings are parsed with the current person's locale, so in a locale with
                        // a decimal comma "1,5" becomes 1.5. An unparsable string clears the
                        // value, and a non-string must be a boxed double or null, otherwise the
                        // cast throws.
                        if (double.TryParse(value as string, NumberStyles.Number, CultureInfo.GetCultureInfo(PersonPrincipal.CurrentPerson.LocaleId()), out tempValue))
                            DoubleValue = tempValue;
                        else
                            DoubleValue = value is string ? null : (double?)value;
                        break;
                    case KindDataType.DataTypeId.User:
                        var s = value as string;
                        int i;
                        // Numeric strings are parsed and other strings clear the value; a
                        // non-string must be a boxed int or null, otherwise the cast throws.
                        if (s != null && int.TryParse(s, out i))
                            NodeIdValue = i;
                        else
                            NodeIdValue = value is string ? null : (int?)value;
                        break;
                }
            }
        }

        #region Initialization

        /// <summary>
        /// Returns with every slot untouched when StringValue is null, and also for Text, User or
        /// unknown types.
        /// </summary>
        public void LoadValues()
        {
            //Parse stringValue (if present) and load it to appropriate type
            if (StringValue == null)
                return;

            switch ((KindDataType.DataTypeId)KindDataTypeId)
            {
                case KindDataType.DataTypeId.Text:
                case KindDataType.DataTypeId.User:
                default:
                    return;
                case KindDataType.DataTypeId.Date:
                    DateTime dateTimeValue;
                    // Dates follow the current person's locale; if parsing fails, DateTimeValue
                    // keeps its previous value.
                    if (DateTime.TryParse(StringValue, new CultureInfo(PersonPrincipal.CurrentPerson.LocaleId()), DateTimeStyles.None, out dateTimeValue))
                        DateTimeValue = new CustomDateTimeModel(dateTimeValue);
                    break;
                case KindDataType.DataTypeId.Number:
                    //Attribut "AttributeValue" - It will be string value always, but we need to parse
                    DoubleValue = double.Parse(StringValue, CultureInfo.InvariantCulture.NumberFormat);
                    break;
            }
        }

        /// <summary>
        /// Returns one visible Result row per id, in the order ToIntList yields them, taking the
        /// name and data type from each property definition.
        /// </summary>
        public static List<SuggestPropertyKindTemplateModel> GetInitialValues(string propertyIds, IPropertyDefinitionService propertyDefinitionService)
        {
            var ids = propertyIds.ToIntList();
            var listProperties = new List<SuggestPropertyKindTemplateModel>();
            foreach (var id in ids)
            {
                var prop = propertyDefinitionService.GetById(id);
                listProperties.Add(new SuggestPropertyKindTemplateModel
                {
                    Id = id,
                    Name = prop.txtName,
                    Visible = true,
                    DataTypeId = prop.KindDataTypeId,
                    RowType = SuggestionRowType.Result
                });
            }
            return listProperties;
        }

        #endregion Initialization
    }
}
