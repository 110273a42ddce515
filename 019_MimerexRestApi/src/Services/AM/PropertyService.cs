/*
 * Reads and writes object property values for the current person. Reads fetch properties for a set
 * of objects, with administrator visibility decided by a global role. When a language header is
 * present, numeric values are then rewritten in the person's locale. Updates resolve each
 * requested property to its kind record by ID or by localized name, turn behavior IDs and user
 * names into stored values, and normalize legacy date strings. They then split the values into
 * logged and unlogged sets, which are written in two calls to the core property API.
 */
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Services.AM.Interfaces;
using Microsoft.AspNetCore.Http;
using System.Globalization;
using PropertyKind = Mimerex.RestApi.Models.AM.PropertyKind;
using tblKind = Mimerex.API.Common.Model.Database.tblKind;

namespace Mimerex.RestApi.Services.AM
{
    public class PropertyService : Services.Common.BaseService, IPropertyService
    {
        private IPropertyRepository propertyRepository;
        private IObjectPropertyKindRepository propertyKindRepository;

        public PropertyService(IPropertyRepository propertyRepository, IObjectPropertyKindRepository propertyKindRepository)
        {
            this.propertyRepository = propertyRepository;
            this.propertyKindRepository = propertyKindRepository;
        }

        /// <summary>
        /// The administrator flag is passed to the repository, which decides which properties are
        /// visible. Localization then runs on the returned objects.
        /// </summary>
        public async Task<IEnumerable<ObjectProperty>> GetAllByObjects(IEnumerable<int> objectIds)
        {
            bool isAMAdmin = PersonRights.HaveGlobalRole(PersonPrincipal.CurrentPersonId, RoleBehavior.BehaviorId.WithRight_AssetManagementAdministrator);
            var properties = await propertyRepository.GetAllByObjects(objectIds, isAMAdmin);
            properties = GetLocalizedDoubleValues(properties);
            return properties;
        }


        public async Task Update(int objectId, UpdateProperties propertiesToUpdate)
        {
            if (propertiesToUpdate == null || propertiesToUpdate.Value == null)
            {
                throw new InvalidPropertyException("No properties to update");
            }

            // Values are split by LogChange, which defaults to true when absent, so the core API
            // records history for one set and not the other.
            IDictionary<string, object> apiLoggedProperties = new Dictionary<string, object>();
            IDictionary<string, object> apiNotLoggedProperties = new Dictionary<string, object>();
            foreach (UpdateProperty property in propertiesToUpdate.Value)
            {
                tblKind? propDef = null;
                string propertyName = string.Empty;

                // KindId takes precedence over Name. A name is first mapped from the person's
                // locale to its non-localized form and then looked up in lowercase. A null name
                // throws ArgumentException, and a failed lookup throws MissingPropertyException.
                if (property.KindId.HasValue)
                {
                    propDef = propertyKindRepository.GetByKindId(property.KindId.Value);
                    if (propDef == null)
                    {
                        throw new MissingPropertyException($"Property with KindId {property.KindId} was not found.");
                    }
                    propertyName = propDef.txtName;
                }
                else
                {
                    string? name = await propertyRepository.GetNonLocalizedName(property.Name ?? throw new ArgumentException("Property name cannot be null."), PersonPrincipal.CurrentPersonLocaleOrDefault);
                    propertyName = name ?? throw new MissingPropertyException("Property " + property.Name + " not found.");
                    propDef = propertyKindRepository.GetByName(propertyName.ToLower()).FirstOrDefault() ?? throw new MissingPropertyException("Property " + propertyName + " was not found.");
                }

                object? propertyValue = property.Value;
                // For user-kind properties the behavior ID itself becomes the value. For other
                // kinds it is looked up as that kind's stored value, and an unknown ID throws.
                if (property.KindValueBehaviorId.HasValue)
                {
                    if (propDef.intKindCode == (int)API.AM.Model.Kind.KindCode.Users)
                    {
                        propertyValue = property.KindValueBehaviorId;
                    }
                    else
                    {
                        string? value = propertyKindRepository.GetValueByKindValueBehaviorId(propDef.intKindId, property.KindValueBehaviorId.Value);
                        if (value == null)
                        {
                            throw new MissingPropertyException($"KindValueBehaviorId {property.KindValueBehaviorId.Value} was not found on property {propertyName}.");
                        }
                        propertyValue = value;
                    }
                }

                // A user-kind value that parses as an integer, such as 17, is kept as an ID. Other
                // text is treated as a user name. If a user object matches, its ID replaces both
                // the value and the behavior ID; otherwise the text passes on unchanged.
                if (propDef.intKindCode == (int)API.AM.Model.Kind.KindCode.Users) //try tp set user id
                {
                    bool isValueId = int.TryParse($"{propertyValue}", out _);
                    if (!isValueId)
                    {
                        int? userObjectId = this.propertyRepository.GetUserObjectIdByName(propertyValue?.ToString());
                        if (userObjectId.HasValue) //user name was given -> set user id
                        {
                            propertyValue = userObjectId;
                            property.KindValueBehaviorId = userObjectId;
                        }
                    }
                }

                propertyValue = ParseLegacyDateTime(propertyValue, propertyName);

                if (property.LogChange ?? true)
                {
                    // Dictionary.Add throws ArgumentException if two entries in one request
                    // resolve to the same property name within the same set.
                    apiLoggedProperties.Add(propertyName, propertyValue);
                }
                else
                {
                    apiNotLoggedProperties.Add(propertyName, propertyValue);
                }
            }

            // Both update calls run even when a dictionary is empty, and the logged set is written
            // first.
            API.AM.ObjectProperty.Update(userId: PersonPrincipal.CurrentPersonId,
                objectId: objectId,
                properties: apiLoggedProperties);

            API.AM.ObjectProperty.Update(userId: PersonPrincipal.CurrentPersonId,
                objectId: objectId,
                properties: apiNotLoggedProperties,
                logChange: false);
        }

        /// <summary>
        /// Looks up the kind by lowercase invariant name to learn whether the property is a date or
        /// date-time. For those types a blank string becomes null; for other types it is returned
        /// as given.
        /// </summary>
        private object? ParseLegacyDateTime(object? value, string nonLocalizedName)
        {
            try
            {
                var def = this.propertyKindRepository.GetByName(nonLocalizedName.ToLowerInvariant()).FirstOrDefault();
                bool isDateOrDateTime = (def?.KindDataTypeId == (int)API.AM.Model.Property.PropertyType.dtDate) || (def?.KindDataTypeId == (int)API.AM.Model.Property.PropertyType.dtDateTime);

                if (value == null) return null;
                string? strValue = value.ToString();

                if (string.IsNullOrWhiteSpace(strValue)) return isDateOrDateTime ? null : value;

                // A value is converted only if it matches one of these fixed formats in the
                // invariant culture and belongs to a date property, which then receives the parsed
                // DateTime. Example: a string in dd.MM.yyyy form on a date property becomes a
                // DateTime. All other values are returned as they came in.
                var legacyFormats = new[] { "dd.MM.yyyy", "dd. MM. yyyy", "d.M.yyyy", "d. M. yyyy", "M/d/yyyy" };
                if (DateTime.TryParseExact(strValue, legacyFormats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime parsed))
                {
                    if (def?.KindDataTypeId == (int)API.AM.Model.Property.PropertyType.dtDate) return parsed;
                }
            }
            catch (Exception )
            {
                // If lookup fails for legacy strings, just pass the original value down to the API
            }

            return value;
        }

        /// <summary>
        /// Administrators and other persons get different sets from the repository, chosen by the
        /// same global-role check used for property reads.
        /// </summary>
        public IEnumerable<PropertyKind> GetAll()
        {
            bool isAMAdmin = PersonRights.HaveGlobalRole(PersonPrincipal.CurrentPersonId, RoleBehavior.BehaviorId.WithRight_AssetManagementAdministrator);
            return this.propertyRepository.GetAll(isAMAdmin);
        }

        /// <summary>
        /// Runs only when the X-Mimerex-Language header is present; otherwise values keep their
        /// stored form.
        /// </summary>
        private IEnumerable<ObjectProperty> GetLocalizedDoubleValues(IEnumerable<ObjectProperty> properties)
        {
            // The header only switches localization on. Its content is not used; the locale comes
            // from the person's settings instead.
            var lang = new HttpContextAccessor()?.HttpContext?.Request?.Headers["X-Mimerex-Language"];
            if (string.IsNullOrEmpty(lang?.ToString()))
                return properties;

            int personLocaleId = PersonPrincipal.CurrentPersonLocaleOrDefault;

            // Values are changed on the property objects themselves, and the same sequence is
            // returned.
            foreach (var prop in properties)
            {
                if (string.IsNullOrWhiteSpace(prop.Value))
                    continue;

                // Only localize numeric values
                if (prop.DataType != null && prop.DataType.Equals("number", StringComparison.OrdinalIgnoreCase))
                {
                    // Stored values are parsed in the invariant culture and rewritten with the
                    // property's precision; values that fail to parse or format stay unchanged.
                    if (double.TryParse(prop.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var num))
                    {
                        try
                        {
                            // Localize value to person's locale
                            prop.Value = DoubleExtensions.ToLocalizedString(num, personLocaleId, prop.Precision);
                        }
                        catch
                        {
                            // If localization fails, keep the original value
                        }
                    }
                }
            }
            return properties;
        }
    }
}
