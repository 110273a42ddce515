/*
 * Print kinds of the XML export: incompatibilities and already-existing items come first, then the
 * valid kinds from 7 to 10.
 */
namespace Mimerex.API.AM.Model.XmlExport
{
    public enum PrintType
    {
        IncompatibleVersion = 0,
        IncompatibleLanguage = 1,
        PropertyAlreadyExists = 2,
        IconAlreadyExists = 3,
        ObjectTypeAlreadyExists = 4,
        PropertyUniquenessViolation = 5,
        InvalidEnd = 6,
        ValidProperty = 7,
        ValidClass = 8,
        ValidTemplate = 9,
        ValidIcon = 10
    }
}
