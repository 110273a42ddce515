using System.Collections.Generic;

namespace Mimerex.API.AM.Model.SwLibrary
{
    /// <summary>
    /// Obsahuje záznam v registru
    /// </summary>
    public record SwRegistryEntryDto
    {
        /// <summary>
        /// Values defaults to null, not an empty dictionary. Equality and copies made with `with`
        /// compare and share the dictionary by reference, not by its contents.
        /// </summary>
        public SwRegistryEntryDto(long? Type, string Path, Dictionary<string, object> Values = null)
        {
            this.Type = Type;
            this.Path = Path;
            this.Values = Values;
        }


        public long? Type { get; init; }

        /// <summary>
        /// Cesta v registru
        /// </summary>
        public string Path { get; init; }

        /// <summary>
        /// Hodnoty v registru <name, value>
        /// </summary>
        public Dictionary<string, object> Values { get; init; }

        public void Deconstruct(out long? Type, out string Path, out Dictionary<string, object> Values)
        {
            Type = this.Type;
            Path = this.Path;
            Values = this.Values;
        }
    }
}
