/*
 * Helpers for OData requests: reversible escaping of characters that cannot appear in OData
 * property names, and copying changed properties from a Delta onto another object by reflection.
 */
using Mimerex.API.Utils;
using Microsoft.AspNetCore.OData.Deltas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Mimerex.RestApi.Infrastructure.Helpers
{
    public static partial class ODataHelper
    {
        /// <summary>
        /// Each character maps to "_x", its four-digit hex code and "_", so "Due Date" becomes
        /// "Due_x0020_Date" and decodes back.
        /// </summary>
        private static readonly IDictionary<string, string> EncodingMap = new Dictionary<string, string>
        {
            { " ", "_x0020_" },
            { "(", "_x0028_" },
            { "-", "_x002D_" },
            { ")", "_x0029_" },
            { "%", "_x0025_" },
            { "\\", "_x005C_" } // rule order matters
        };

        public static string EncodeODataSpecialChars(this string input)
        {
            foreach (var c in EncodingMap)
            {
                input = input.Replace(c.Key, c.Value);
            }

            return input;
        }

        /// <summary>
        /// Undoes each replacement in the map, so a name encoded by EncodeODataSpecialChars comes
        /// back to its plain form.
        /// </summary>
        public static string DecodeODataSpecialChars(this string input)
        {
            foreach (var c in EncodingMap)
            {
                input = input.Replace(c.Value, c.Key);
            }

            return input;
        }

        public static void UpdateValueIfChanged<TSource, TTarget>(
            string changedProperty,
            string targetProperty,
            Delta<TSource> sourceEntity,
            TTarget targetEntity,
            IEnumerable<string> changedValues)
            where TSource : class
        {
            // Only properties the client sent are copied; the other properties on the target are
            // left as they are.
            if (changedValues.Contains(changedProperty))
            {
                sourceEntity.TryGetPropertyValue(changedProperty, out object value);

                if (value is DateTimeOffset)
                {
                    // DateTimeOffset values are stored as their UTC DateTime, so 12:00+02:00
                    // becomes 10:00.
                    value = ((DateTimeOffset)value).UtcDateTime;
                }

                // targetProperty must name a public property of the target's runtime type, and
                // that property's type must accept the value.
                targetEntity.GetType().GetProperty(targetProperty).SetValue(targetEntity, value);
            }
        }

    }
}
