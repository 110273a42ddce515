using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mimerex.WebApp.Models.Sections.FormEditor
{
    /// <summary>
    /// Form Editor Mode which allows distinguish Form for Service and State
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter), true)]
    public enum FormEditorMode
    {
        /// <summary>
        /// Serialized as a camel-case name instead of a number because of the converter above.
        /// </summary>
        Service = 0,
        State = 1
    }
}
