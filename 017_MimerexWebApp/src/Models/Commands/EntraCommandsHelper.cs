/*
 * Holds Entra command state: an optional selected id plus selected, deletable and tenant counts.
 */
using Newtonsoft.Json;
using System;

namespace Mimerex.WebApp.Models.Commands
{
    public class EntraCommandsHelper
    {
        public int? SelectedId { get; set; }
        public int SelectedCount { get; set; }
        public int SelectedToDeleteCount { get; set; }
        
        public int TenantsCount { get; set; }

        /// <summary>
        /// Returns an existing instance as is and parses a string as JSON. It turns null into a
        /// default instance and rejects any other type with an ArgumentException naming inputValue.
        /// </summary>
        public static EntraCommandsHelper LoadFrom(object inputValue)
        {
            if (inputValue is EntraCommandsHelper direct)
                return direct;

            if (inputValue is string text)
                return JsonConvert.DeserializeObject<EntraCommandsHelper>(text);

            if (inputValue == null)
                return new EntraCommandsHelper();

            throw new ArgumentException(
                $"Invalid value type {inputValue.GetType().FullName} for inputValue",
                nameof(inputValue));
        }
    }

}
