using Mimerex.API.SD.Model;
using Mimerex.WebApp.Resources;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Mimerex.WebApp.Models.Exceptions;

/// <summary>
/// The required columns a ticket lacks for a state change. MessageNoLink is the plain text shown
/// beside the form; Message adds a link: to set the deadline (EditDeadline) when the deadline is
/// missing, else to edit the ticket (EditUrl), once the caller has given that address.
/// </summary>
public class RequiredFieldsException : Mimerex.API.SD.Exceptions.ValidationException
{
    public IEnumerable<StateRequiredColumnModel> Fields { get; }

    /// <summary>
    /// The address of the form that sets the ticket's deadline, given by the caller when the
    /// deadline is among the missing columns.
    /// </summary>
    public string EditDeadline { get; set; }

    /// <summary>
    /// The address of the ticket's edit form, where the other columns are filled in.
    /// </summary>
    public string EditUrl { get; set; }

    public bool IsDeadlineRequired => Fields != null && Fields.Any(f => f.IsDeadline);

    /// <summary>
    /// The given text, else the localized sentence followed by the missing columns' titles.
    /// </summary>
    public string MessageNoLink { get; }

    public override string Message
    {
        get
        {
            var (url, text) = IsDeadlineRequired && !string.IsNullOrEmpty(EditDeadline)
                ? (EditDeadline, Localization.SetDeadline)
                : (EditUrl, Localization.Edit);

            return string.IsNullOrEmpty(url)
                ? MessageNoLink
                : $"{WebUtility.HtmlEncode(MessageNoLink)} <a href=\"{WebUtility.HtmlEncode(url)}\">{WebUtility.HtmlEncode(text)}</a>";
        }
    }

    public RequiredFieldsException(IEnumerable<StateRequiredColumnModel> fields, string messageText = null)
        : base(string.Empty, messageText ?? DefaultMessage(fields))
    {
        Fields = fields;
        MessageNoLink = messageText ?? DefaultMessage(fields);
    }

    private static string DefaultMessage(IEnumerable<StateRequiredColumnModel> fields)
    {
        var titles = fields == null ? string.Empty : string.Join(", ", fields.Select(f => f.ToString()));
        return string.IsNullOrEmpty(titles)
            ? Localization.TicketHasNotFilledRequiredFieldsForSelectedState
            : $"{Localization.TicketHasNotFilledRequiredFieldsForSelectedState} {titles}";
    }
}
