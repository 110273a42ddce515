/*
 * Maps a column type name or an integer type code to an AttributeDataType through two fixed lookup
 * tables. Anything not listed throws ArgumentException with the input in the message.
 */
namespace Mimerex.Scim.Utils
{
    using System;
    using System.Collections.Generic;

    static class StringExtensions
    {
        /// <summary>
        /// Keys match case-sensitively, so "INT" is not found, and "user" maps to integer just like
        /// "int".
        /// </summary>
        private static readonly Dictionary<string, AttributeDataType> dictionary = new Dictionary<string, AttributeDataType>()
        {
            { "int", AttributeDataType.integer },
            { "nvarchar", AttributeDataType.@string },
            { "datetime", AttributeDataType.dateTime },
            { "float", AttributeDataType.@decimal },
            { "bit", AttributeDataType.boolean },
            { "user", AttributeDataType.integer }
        };

        /// <summary>
        /// Codes 1 and 4 both map to string, and any code outside 1 to 5 throws.
        /// </summary>
        private static readonly Dictionary<int, AttributeDataType> dictionaryTypes = new Dictionary<int, AttributeDataType>()
        {
            { 1, AttributeDataType.@string },
            { 2, AttributeDataType.dateTime },
            { 3, AttributeDataType.integer },
            { 4, AttributeDataType.@string },
            { 5, AttributeDataType.boolean }
        };

        public static AttributeDataType ToAttributeDataType(this string input)
        {
            // A null input makes TryGetValue throw ArgumentNullException before any lookup.
            if (dictionary.TryGetValue(input, out var result))
            {
                return result;
            }


            throw new ArgumentException("Data type '" + input + "' cannot be found.");
        }

        public static AttributeDataType ToAttributeDataType(this int input)
        {
            if (dictionaryTypes.TryGetValue(input, out var result))
            {
                return result;
            }


            throw new ArgumentException($"Data type '{input}' cannot be found.");
        }
    }
}
