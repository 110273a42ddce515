/*
 * Builds a localized missing-required-fields message from the exception's fields, quoting and
 * comma-joining their localized titles.
 */
using System.Linq;
using Mimerex.API.SD.Exceptions;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Infrastructure;

public static class RequiredFieldsExtensions
{
    public static string GetNewTicketMessage(this RequiredFieldsException rex)
    {
        return string.Format(Localization.NewTicketMissingRequiredColumns, rex.GetEmptyColumns());
    }

    public static string GetEmptyColumns(this RequiredFieldsException rex)
    {
        // Fields titled Name and Date yield: "Name", "Date".
        return string.Join(", ", rex.Fields.Select(f => "\"" + f.LocalizedTitle + "\""));
    }
}
