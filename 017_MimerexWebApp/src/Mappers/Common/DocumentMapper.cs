/*
 * Converts documents both ways between two types named tDocument.
 */
using Mimerex.WebApp.Models.Database;
using Riok.Mapperly.Abstractions;

namespace Mimerex.WebApp.Mappers.Common;

[Mapper(
    PropertyNameMappingStrategy = PropertyNameMappingStrategy.CaseInsensitive)]
internal static partial class DocumentMapper
{
    /// <summary>
    /// The API type is reached through the enclosing Mimerex namespace, while the unqualified name
    /// resolves to the web app model through the using directive.
    /// </summary>
    public static partial API.Common.Model.Database.tDocument? ToApiTDocument(this tDocument? source);

    public static partial tDocument? ToWaTDocument(this API.Common.Model.Database.tDocument? source);
}
