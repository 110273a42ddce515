/*
 * Turns edits made in a property grid into stored object property values and reports errors and
 * warnings back to the form. ToEditPropertyValue fills an edit model from a JSON row, and the two
 * EditPropertyValue overloads save it. The overload taking only a model state converts the typed
 * form field into text with GetValue. The text overload then parses that text by data type,
 * validates it and writes it to one or many objects. Problems with a single object become
 * exceptions that the catch blocks turn into messages; in bulk edits some become warnings.
 */
using Mimerex.API.AM;
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.ViewModels.AM.Object;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Dynamic;
using System.Globalization;
using System.Linq;

namespace Mimerex.WebApp.Models.AM.Property;

public class PropertyModel
{
    /// <summary>
    /// Resolved from DIContainerAccessor in the constructor, like _propertyDefinitionService, while
    /// the other two services are injected.
    /// </summary>
    private IPropertyService _propertyService;
    private readonly API.AM.Service.Interfaces.IObjectPropertyService _objectPropertyService;
    private readonly IObjectsService _objectsService;
    private readonly IPropertyDefinitionService _propertyDefinitionService;

    public PropertyModel(API.AM.Service.Interfaces.IObjectPropertyService objectPropertyService, IObjectsService objectsService)
    {
        _propertyService = DIContainerAccessor.Get<IPropertyService>();
        _objectPropertyService = objectPropertyService;
        _objectsService = objectsService;
        _propertyDefinitionService = DIContainerAccessor.Get<IPropertyDefinitionService>();
    }

    /// <summary>
    /// Type names in the JSON are not honoured. The stored value and inherit flag then replace what
    /// the row carried. IsEdit is set to true so that a later EditPropertyValue call skips adding
    /// missing properties.
    /// </summary>
    public EditPropertyValueViewModel ToEditPropertyValue(string rowData)
    {
        var propertyViewModel = JsonConvert.DeserializeObject<EditPropertyValueViewModel>(rowData, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None });

        var objectProperty = _propertyService.Get(propertyViewModel.NodeId, propertyViewModel.KindId, propertyViewModel.ColumnName);
        propertyViewModel.Value = objectProperty.Value;
        propertyViewModel.Inherit = objectProperty.Inheritable;
        // Mandatory is true when the model says MandatoryForAll, or when the kind is mandatory on
        // this particular node.
        propertyViewModel.Mandatory = propertyViewModel.MandatoryForAll || _propertyService.IsMandatoryOnObject(propertyViewModel.KindId, propertyViewModel.NodeId);
        propertyViewModel.IsEdit = true;
        return propertyViewModel;
    }

    private List<int> GetObjectIds(EditPropertyValueViewModel model)
    {
        //List z objectIds
        var objectIds = new List<int>();
        if (model.NodeId > 0)
        {
            objectIds.Add(model.NodeId);
        }

        // A non-empty comma-separated ObjectIds replaces the list rather than extending it, so
        // NodeId is then used only if it also appears in ObjectIds.
        if (!string.IsNullOrEmpty(model.ObjectIds))
        {
            objectIds = model.ObjectIds.ToIntList(',');
        }
        return objectIds;
    }

    public EditResult EditPropertyValue(EditPropertyValueViewModel model, string textValue, ModelStateDictionary modelState = null)
    {
        var errors = new List<string>();
        var warnings = new List<string>();
        var displayValue = textValue;
        var propertyDoubleValue = new PropertyDoubleValue();

        // An invalid model state returns no errors and the raw text as the display value, so
        // nothing is saved.
        if (modelState != null && !modelState.IsValid)
        {
            //neplatný model
            return new EditResult(errors, warnings, displayValue);
        }

        var objectIds = GetObjectIds(model);

        try
        {
            // Empty or null text leaves value null and skips parsing, so the property is written
            // with no value.
            object value = null;
            if (!string.IsNullOrEmpty(textValue))
            {
                switch ((KindDataType.DataTypeId)model.KindDataTypeId)
                {
                    case KindDataType.DataTypeId.Text:
                        // Text longer than 255 characters is rejected, and its message ends up in
                        // errors through the catch that handles InvalidPropertyLengthException.
                        if (textValue.Length > 255)
                        {
                            throw new InvalidPropertyLengthException(string.Format(Localization.StringMaxLength, string.Empty, 255));
                        }
                        value = textValue;
                        break;
                    case KindDataType.DataTypeId.Number:
                        // Parsing uses the current person's locale. Input that overflows to
                        // infinity is rejected as well as unparsable text, so the value stays
                        // finite.
                        if (!double.TryParse(textValue, NumberStyles.Number, CultureInfo.GetCultureInfo(PersonPrincipal.CurrentPerson.LocaleId()), out var doubleValue) || double.IsInfinity(doubleValue))
                        {
                            throw new InvalidPropertyLengthException(Localization.InsertNumberInFormat);
                        }
                        value = doubleValue;
                        // DisplayValue is rounded to model.Precision for the grid, while
                        // PropertyDoubleValue carries the unrounded localized text.
                        displayValue = doubleValue.ToLocalizedString(model.Precision);

                        propertyDoubleValue = new PropertyDoubleValue(true, doubleValue.ToLocalizedString());
                        break;
                    case KindDataType.DataTypeId.Date:
                        // A failed parse throws FormatException, which the general catch turns
                        // into the InsertDateInFormat message because the kind is Date.
                        var isParsed = DateTime.TryParse(textValue, CultureInfo.GetCultureInfo(PersonPrincipal.CurrentPerson.LocaleId()), DateTimeStyles.None, out var dateoutput);

                        // check date range
                        if (!isParsed)
                        {
                            throw new FormatException();
                        }

                        var minSqlDate = SqlDateTime.MinValue.Value;
                        var maxSqlDate = SqlDateTime.MaxValue.Value;

                        // Dates outside the SqlDateTime range are rejected. The message shows both
                        // bounds in the person's short date format.
                        if (dateoutput < minSqlDate || dateoutput > maxSqlDate)
                        {
                            var minDate = minSqlDate.ToString("d", CultureInfo.GetCultureInfo(PersonPrincipal.CurrentPerson.LocaleId()));
                            var maxDate = maxSqlDate.ToString("d", CultureInfo.GetCultureInfo(PersonPrincipal.CurrentPerson.LocaleId()));

                            throw new InvalidPropertyLengthException(string.Format(Localization.InvalidDateRange, minDate, maxDate));
                        }

                        value = dateoutput;
                        // Without a format provider this uses the current thread culture, not the
                        // person's locale used for parsing.
                        displayValue = dateoutput.ToString("d");
                        break;
                    case KindDataType.DataTypeId.User:
                        // Non-numeric text throws FormatException here. For the User type the
                        // general catch rethrows it instead of adding a message.
                        var nodeId = int.Parse(textValue);
                        value = nodeId;
                        displayValue = tblNode.GetSpecificNodeSuggestionForMoving(nodeId).txtName;
                        break;
                    default:
                        break;
                }
            }

            // For templates each object gets the property added or updated directly. The method
            // then returns without calling BulkUpdate.
            if (model.IsTemplate)
            {
                // Equivalent to Mandatory = MandatoryForAll || Mandatory.
                model.Mandatory = model.MandatoryForAll ? model.MandatoryForAll : model.Mandatory;
                // When the form gives no inherit choice, inheritance is on unless the kind's
                // intFlags equal exactly the Calculated flag.
                var inherit = model.Inherit ?? (_propertyDefinitionService.GetById(model.KindId).intFlags != (int)tblKind.KindFlags.Calculated);

                foreach (int objectId in objectIds)
                {
                    var property = _propertyService.Get(objectId, model.KindId);

                    if (property == null)
                    {
                        _propertyService.Add(objectId, model.KindId, value, inherit, model.Mandatory);
                    }
                    else
                    {
                        _propertyService.Edit(objectId, model.KindId, value, inherit, model.Mandatory);
                    }

                    // Required-property alerts are recalculated for every object sharing this
                    // object's class, once per edited object.
                    var classId = _objectsService.GetObjectClassId(objectId);
                    var ids = _objectsService.GetObjectIdsByClassIds([classId]);
                    _objectPropertyService.CalculateRequiredPropertyAlert(string.Join(',', ids));
                }
                return new EditResult(errors, warnings, displayValue, propertyDoubleValue);
            }



            // For a new assignment, objects lacking the property first get it with a null value.
            // BulkUpdate runs with updateOnlyIfExists and would otherwise skip them.
            if (!model.IsEdit)
            {
                foreach (int objectId in objectIds)
                {
                    var property = _propertyService.Get(objectId, model.KindId);
                    if (property == null)
                    {
                        model.Mandatory = (model.MandatoryForAll ? model.MandatoryForAll : model.Mandatory);
                        _propertyService.Add(objectId: objectId, kindId: model.KindId, value: null, inheritable: model.Inherit ?? false, model.Mandatory);
                    }
                }
            }

            // raiseError is passed as true. Its results are inspected below: single-object
            // failures become exceptions, while bulk edits surface only the permission warning.
            var updateResult = API.AM.ObjectProperty.BulkUpdate(
                PersonPrincipal.CurrentPersonId,
                objectIds,
                model.KindId,
                value,
                raiseError: true,
                updateOnlyIfExists: true);

            //Automatická akce způsobila chybu, přidání chybové hlášky
            if (!string.IsNullOrEmpty(updateResult.ErrorMessage) && objectIds.Count == 1)
            {
                // With several objects an automatic-action error message is not reported.
                throw new ObjectPropertyAutoActionException(updateResult.ErrorMessage);
            }

            //Uživatel nemá oprávnění upravit vlastnost objektu
            if (updateResult.UnauthorizedObjectIds.Any())
            {
                if (objectIds.Count == 1)
                {
                    //zobrazení chybové hlášky při okamžité editaci vlastnosti objektu
                    throw new UnauthorizedObjectOperationException($"Unauthorized object access: person ID {PersonPrincipal.CurrentPersonId}, object ID {objectIds.First()}");
                }
                //zobrazení warningové hlášky při bulk editu
                warnings.Add(Localization.NotPermittedPropertyWarning);
            }

            // A missing property is raised only for a single object.
            if (updateResult.MissingPropertyObjectIds.Any() && objectIds.Count == 1)
            {
                throw new MissingPropertyException($"Property not found on object {objectIds.First()}");
            }

            // The recipient comment is written to every edited object that has the move-to comment
            // property, and only for the related-nodes kind code.
            if (model.ShowCommentForRecipient && model.KindCode == (int)tblKind.KindCode.KindRelatedNodes)
            {
                var moveToObjects = _objectsService.GetWithProperty(objectIds, tblKind.KindCode.KindMoveToObjectComment);
                foreach (var moveTo in moveToObjects)
                {
                    API.AM.ObjectProperty.Update(moveTo, tblKind.KindCode.KindMoveToObjectComment, model.CommentForRecipient);
                }
            }
        }
        catch (PropertyValueViolatesUniquenessException)
        {
            // Uniqueness violations are attached to the StringValue field, so they appear next to
            // the text input.
            var nonUniqueValue = string.Format(Localization.NotUniqueValue, textValue);
            errors.Add(nonUniqueValue);
            if (modelState != null)
            {
                modelState.AddModelError("StringValue", nonUniqueValue);
            }
        }
        catch (Exception ex) when (ex is ObjectPropertyAutoActionException || ex is InvalidPropertyLengthException)
        {
            errors.Add(ex.Message);
            if (modelState != null)
            {
                model.AutoActionErrorMessage = ex.Message;
                // The empty InvalidateModel error only marks the model state invalid. The visible
                // text is carried in AutoActionErrorMessage.
                modelState.AddModelError("InvalidateModel", "");
            }
        }
        catch (MissingCybersecurityPropertyException ex)
        {
            errors.Add(ex.Message);
            // This message is stored on the model even when no model state is given.
            model.CybersecurityErrorMessage = ex.Message;
            if (modelState != null)
            {
                modelState.AddModelError("InvalidateModel", "");
            }
        }
        catch (Exception ex)
        {
            // Only format and value-type failures for Date and Number kinds become field messages.
            // Every other exception propagates to the caller.
            if (ex is InvalidPropertyValueTypeException || ex is FormatException)
            {
                if (model.KindDataTypeId == (int)KindDataType.DataTypeId.Date)
                {
                    var dateError = Localization.InsertDateInFormat;
                    errors.Add(dateError);
                    if (modelState != null)
                    {
                        modelState.AddModelError("DateTimeValue.Date", dateError);
                    }
                }
                else if (model.KindDataTypeId == (int)KindDataType.DataTypeId.Number)
                {
                    var numberError = Localization.InsertNumberInFormat;
                    errors.Add(numberError);
                    if (modelState != null)
                    {
                        // Removing the entry first drops the model binder's own DoubleValue error,
                        // so only this message remains.
                        modelState.Remove("DoubleValue");
                        modelState.AddModelError("DoubleValue", numberError);
                    }
                }
                else
                {
                    throw;
                }
            }
            else
            {
                throw;
            }
        }

        return new EditResult(errors, warnings, displayValue, propertyDoubleValue);
    }

    /// <summary>
    /// Without PropertyIds this simply converts the form value and delegates. Otherwise each id is
    /// set as model.KindId in turn and saved with the same value and data type. The model is left
    /// holding the last id.
    /// </summary>
    public EditResult EditPropertyValue(EditPropertyValueViewModel model, ModelStateDictionary modelState)
    {
        if (string.IsNullOrEmpty(model.PropertyIds))
        {
            return EditPropertyValue(model, GetValue(model, modelState), modelState);
        }

        var errors = new List<string>();
        var warnings = new List<string>();
        var properties = model.PropertyIds.ToIntList(',');
        foreach (var property in properties)
        {
            model.KindId = property;
            var editValues = EditPropertyValue(model, GetValue(model, modelState), modelState);
            errors.AddRange(editValues.Errors);
            warnings.AddRange(editValues.Warnings);
        }
        // The display value is empty because several properties were edited at once.
        return new EditResult(errors, warnings, "");
    }

    /// <summary>
    /// Returns the form value as text in the format the text overload parses, or null when the
    /// field is empty.
    /// </summary>
    private string GetValue(EditPropertyValueViewModel model, ModelStateDictionary modelState)
    {
        var dataType = (KindDataType.DataTypeId)model.KindDataTypeId;

        switch (dataType)
        {
            case KindDataType.DataTypeId.Date:
                // The date field (DateTimeField) posts the chosen date as RfcLocalDate when it says
                // UseRfcDateTime; Date then still holds the text it was shown with.
                var date = model.DateTimeValue?.UseRfcDateTime == true
                    ? (model.DateTimeValue.HasValue ? DateTime.ParseExact(model.DateTimeValue.RfcLocalDate, "yyyy-MM-dd", CultureInfo.InvariantCulture).ToString("d", CultureInfo.GetCultureInfo(PersonPrincipal.CurrentPerson.LocaleId())) : null)
                    : model.DateTimeValue?.Date?.ToString();
                // A date field that has a value but yields no text is flagged, so an unreadable
                // date is not saved as empty.
                if (model.DateTimeValue.HasValue && string.IsNullOrEmpty(date))
                    modelState.AddModelError("DateTimeValue.Date", Localization.InsertDateInFormat);
                return date;
            case KindDataType.DataTypeId.Number:
                var value = model.DoubleValue;
                // A null DoubleValue gives null, which the text overload treats as clearing the
                // property.
                return value?.ToLocalizedString();
            case KindDataType.DataTypeId.Text:
                return model.StringValue;
            case KindDataType.DataTypeId.User:
                return model.NodeIdValue?.ToString();
            default:
                // Other types give an empty string, so the text overload leaves value null and
                // skips parsing.
                return string.Empty;
        }
    }

    private Dictionary<string, object> GetPropertyDictionary(string name, object value)
    {
        var dictionary = new Dictionary<string, object> { { name, value } };
        return dictionary;
    }

    /// <summary>
    /// Errors and Warnings are collected for the caller. PropertyDoubleValue is null when
    /// validation fails early and in multi-property results.
    /// </summary>
    public record EditResult(List<string> Errors, List<string> Warnings, string DisplayValue, PropertyDoubleValue PropertyDoubleValue = null);

    /// <summary>
    /// IsDoubleValue is true only after a number was parsed, and DbValue then holds its unrounded
    /// localized text.
    /// </summary>
    public record PropertyDoubleValue(bool IsDoubleValue = false, string DbValue = "");
}
