/*
 * Reads and writes a public instance property of a reference-type object, where the property is
 * named by a string and found through reflection. Set parses the string into the property's type
 * for a small set of types. Get returns the stored value only if it already has the requested
 * type. Both report an unknown or inaccessible name with the same "Unrecognized or forbidden
 * column" error.
 */
using System.Globalization;
using System.Reflection;

namespace Mimerex.API.Utils
{
    public static class ObjectPropertyValue
    {
        
        public static T Set<T>(this T obj, string propertyName, string value) where T : class 
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException($"'{nameof(propertyName)}' cannot be NULL or empty.", nameof(propertyName));
            }

            // The lookup is case-sensitive and finds only public instance properties, so a static
            // or non-public property counts as unrecognized.
            PropertyInfo propInfo = obj.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);

            if (propInfo != null && propInfo.CanWrite )
            {
                // The branches are tested in order. A null value for a Nullable<T> property clears
                // it first, so an int? given null never reaches int.Parse. A property whose type
                // is not listed here is left unchanged, and the object is still returned.
                if (Nullable.GetUnderlyingType(propInfo.PropertyType) != null && value == null)
                    propInfo.SetValue(obj, null);
                else if (propInfo.PropertyType == typeof(string))
                    propInfo.SetValue(obj, value);
                else if (propInfo.PropertyType == typeof(DateTime) || propInfo.PropertyType == typeof(DateTime?))
                {
                    try
                    {
                        // The text must match the pattern exactly, so a value with seconds or a
                        // single-digit month fails and its FormatException becomes the error
                        // below.
                        propInfo.SetValue(obj, DateTime.ParseExact(value, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
                    }
                    catch (FormatException)
                    {
                        throw new InvalidOperationException("Only format YYYY-MM-DD HH:MM is allowed for datetime column.");
                    }
                }
                else if (propInfo.PropertyType == typeof(Boolean) || propInfo.PropertyType == typeof(Boolean?))
                {
                    propInfo.SetValue(obj, Boolean.Parse(value));
                }
                else if (propInfo.PropertyType == typeof(int) || propInfo.PropertyType == typeof(int?))
                {
                    propInfo.SetValue(obj, int.Parse(value));
                }
                else if (propInfo.PropertyType == typeof(double) || propInfo.PropertyType == typeof(double?))
                {
                    // Unlike the date branch, double.Parse here uses the current culture, so the
                    // decimal separator it accepts depends on the thread's culture.
                    propInfo.SetValue(obj, double.Parse(value));
                }

                return obj;
            }
            throw new InvalidOperationException("Unrecognized or forbidden column.");
        }

        public static TProperty Get<T,TProperty>(this T obj, string propertyName) where T : class
        {
            ArgumentNullException.ThrowIfNull(obj, nameof(obj));
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException($"'{nameof(propertyName)}' cannot be NULL or empty.", nameof(propertyName));
            }

            PropertyInfo propInfo = obj.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);

            if (propInfo != null && propInfo.CanRead)
            {
                // No conversion is attempted: a boxed int read as long fails the type test below
                // and throws, while a null value returns default(TProperty).
                object value = propInfo.GetValue(obj, null);
                if (value == null)
                {
                    return default;
                }
                if (value is TProperty typedValue)
                {
                    return typedValue;
                }
                throw new InvalidOperationException($"Property '{propertyName}' is not of type {typeof(TProperty).Name}.");
            }
            throw new InvalidOperationException("Unrecognized or forbidden column.");
        }

    }
}
