/*
 * Reads and writes the property values of objects. Reads widen visibility when the caller holds
 * the reader role, then reformat numeric values into the caller's locale when the language header
 * is sent. Updates resolve each incoming property to its kind by id or by localized name. They
 * convert behavior ids, user names and legacy date strings into stored values, then split the
 * results into logged and non-logged sets that are written in two calls.
 */
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common;
using Mimerex.API.Database.Repository;
using Mimerex.API.Utils;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.AM;
using Mimerex.RestApi.Services.Common.Implementation;
using System.Globalization;

namespace Mimerex.RestApi.Services.AM.Implementation;

public class PropertyService(IPropertyRepository propertyRepository, IObjectPropertyKindRepository propertyKindRepository) : BaseService, IPropertyService
{
    /// <summary>
    /// Values of this kind code are handled as user object ids: a behavior id is used as is, and
    /// non-numeric text is resolved by user name.
    /// </summary>
    private const int AdiKindCode = 145;
    /// <summary>
    /// Date-type ids: only id 2 has matching strings converted to DateTime, while ids 1 and 4 turn
    /// blank strings into null.
    /// </summary>
    private const int DateDataTypeId = 1;
    private const int LegacyDateTimeDataTypeId = 2;
    private const int DateTimeDataTypeId = 4;

    private IPropertyRepository propertyRepository = propertyRepository;
    private IObjectPropertyKindRepository propertyKindRepository = propertyKindRepository;

    public async Task<IEnumerable<ObjectProperty>> GetAllByObjects(IEnumerable<int> objectIds)
    {
        bool haveAdminRole =
            PersonRights.HaveGlobalRole(PersonPrincipal.CurrentPersonId, RoleBehavior.BehaviorId.ObjectPropertyReader, true);

        // The reader-role flag tells the repository how widely to return properties.
        var result = await propertyRepository.GetAllByObjects(objectIds, haveAdminRole);
        result = GetLocalizedDoubleValues(result);
        return result;
    }

    public async Task Update(int objectId, UpdateProperties propertiesToUpdate)
    {
        // An empty list passes this check and still issues both update calls with empty
        // dictionaries.
        if (propertiesToUpdate == null || propertiesToUpdate.Value == null)
            throw new InvalidPropertyException("No properties to update");

        // Keys are non-localized names, and Add throws on a duplicate, so two entries resolving to
        // one kind fail the whole request before anything is written.
        IDictionary<string, object> apiLoggedProperties = new Dictionary<string, object>();
        IDictionary<string, object> apiNotLoggedProperties = new Dictionary<string, object>();

        foreach (var property in propertiesToUpdate.Value)
        {
            tblKind dbProperty = null;
            string propertyName = string.Empty;

            // A KindId takes priority; the Name is only read when no KindId is given.
            if (property.KindId.HasValue)
            {
                dbProperty = propertyKindRepository.GetByKindId(property.KindId.Value);
                if (dbProperty == null)
                {
                    throw new MissingPropertyException($"Property with KindId {property.KindId} was not found.");
                }
                propertyName = dbProperty.txtName;
            }

            if (dbProperty == null)
            {
                // The name is translated from the caller's locale to its non-localized form, then
                // the kind is found by its lower-cased name, taking the first match.
                propertyName = await propertyRepository.GetNonLocalizedName(property.Name ?? throw new ArgumentException("Property name cannot be null."), PersonPrincipal.CurrentPersonLocaleOrDefault)
                    ?? throw new MissingPropertyException("Property " + property.Name + " not found.");
                dbProperty = propertyKindRepository.GetByName(propertyName.ToLower()).FirstOrDefault()
                    ?? throw new MissingPropertyException("Property " + propertyName + " was not found.");
            }

            var value = property.Value;

            // For the user-id kind the behavior id itself becomes the value; for other kinds it
            // maps to that kind's stored value, and an unknown id throws.
            if (property.KindValueBehaviorId.HasValue)
            {
                if (dbProperty.intKindCode == AdiKindCode)
                {
                    value = property.KindValueBehaviorId;
                }
                else
                {
                    var kindBehaviorValue = propertyKindRepository.GetValueByKindValueBehaviorId(dbProperty.intKindId, property.KindValueBehaviorId.Value)
                        ?? throw new MissingPropertyException($"KindValueBehaviorId {property.KindValueBehaviorId.Value} was not found on property {propertyName}.");

                    value = kindBehaviorValue;
                }
            }

            // Non-integer text on the user-id kind is treated as a user name; when it resolves,
            // both the value and KindValueBehaviorId become the id, and otherwise the text is
            // kept.
            if (dbProperty.intKindCode == AdiKindCode && !int.TryParse(value?.ToString(), out _))
            {
                var personId = propertyRepository.GetUserObjectIdByName(value?.ToString());
                if (personId != null)
                {
                    value = personId;
                    property.KindValueBehaviorId = personId;
                }
            }

            value = ParseLegacyDateTime(value, propertyName);

            // A null or true LogChange counts as logged.
            if (property.LogChange != false)
                apiLoggedProperties.Add(propertyName, value);
            else 
                apiNotLoggedProperties.Add(propertyName, value);
        }


        // The two calls differ only in the last argument, and both run even when one set is empty.
        Mimerex.API.AM.ObjectProperty.Update(PersonPrincipal.CurrentPersonId, objectId, apiLoggedProperties, true, true);
        Mimerex.API.AM.ObjectProperty.Update(PersonPrincipal.CurrentPersonId, objectId, apiNotLoggedProperties, true, false);
    }

    /// <summary>
    /// Looks the kind up again by its invariant lower-cased name. Null stays null, and a blank
    /// string becomes null for date kinds but is otherwise kept. Any exception is swallowed, and
    /// the input value is returned.
    /// </summary>
    private object ParseLegacyDateTime(object value, string nonLocalizedName)
    {
        try
        {
            var prop = propertyKindRepository.GetByName(nonLocalizedName.ToLowerInvariant()).FirstOrDefault();

            var isDateOrDateTime = prop != null &&
                                   (prop.KindDataTypeId == DateDataTypeId ||
                                    prop.KindDataTypeId == DateTimeDataTypeId);


            if (value == null)
                return null;

            var s = value.ToString();
            if (string.IsNullOrWhiteSpace(s))
                return isDateOrDateTime ? null : value;


            // Day-first dotted forms, with or without spaces and with or without padding, plus
            // month-first slashed form; a match on a kind other than id 2 falls through unchanged.
            var formats = new[] { "dd.MM.yyyy", "dd. MM. yyyy", "d.M.yyyy", "d. M. yyyy", "M/d/yyyy" };

            if (DateTime.TryParseExact(s, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
            {
                if (prop != null && prop.KindDataTypeId == LegacyDateTimeDataTypeId)
                    return dt;
            }
        }
        catch (Exception)
        {
        }

        return value;
    }

    public IEnumerable<PropertyKind> GetAll()
    {
        var haveAdminRole = PersonRights.HaveGlobalRole(PersonPrincipal.CurrentPersonId, RoleBehavior.BehaviorId.ObjectPropertyReader, true);

        // The same reader-role flag as the read path controls how many kinds are returned.
        var resutl = propertyRepository.GetAll(haveAdminRole);

        return resutl;
    }

    /// <summary>
    /// Runs only when the X-Mimerex-Language header is present. Stored numbers are parsed in the
    /// invariant culture and reformatted with the property's precision.
    /// </summary>
    private IEnumerable<ObjectProperty> GetLocalizedDoubleValues(IEnumerable<ObjectProperty> properties)
    {
        // The header only switches formatting on; its content is never read, and the locale comes
        // from the person principal.
        var acceptLanguage = new Microsoft.AspNetCore.Http.HttpContextAccessor()?.HttpContext?.Request?.Headers["X-Mimerex-Language"];
        if (string.IsNullOrEmpty(acceptLanguage?.ToString())) 
            return properties;
        
        var locale = PersonPrincipal.CurrentPersonLocaleOrDefault;

        foreach (var p in properties)
        {
            // Only "number" values that parse in the invariant culture are rewritten, in place on
            // the same objects, and a formatting failure leaves the stored text.
            if (!string.IsNullOrWhiteSpace(p.Value) &&
                p.DataType != null && p.DataType.Equals("number", StringComparison.OrdinalIgnoreCase) &&
                double.TryParse(p.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var numberValue))
            {
                try
                {
                    p.Value = numberValue.ToLocalizedString(locale, p.Precision);
                }
                catch
                {
                }
            }
        }

        return properties;
    }
        

}
