namespace Mimerex.API.SD.Model;

/// <summary>
/// Opening text shared by all notification template placeholders about one person of a ticket
/// ("[$TicketRequesterName$]", "[$TicketRequester.tPersonCust.X$]", "[$TicketRequesterAccount...$]"),
/// so a template without any of them can be skipped before the values are read.
/// </summary>
public static class NotificationVariables
{
    public const string PrefixTicketRequester = "[$TicketRequester";

    public const string PrefixTicketRequestedFor = "[$TicketRequestedFor";

    public const string PrefixTicketSolver = "[$TicketSolver";
}

/// <summary>
/// Placeholder names for values that are not ticket columns but are filled when a notification
/// is built (wrap them with TemplateExtensions.Wrap, e.g. "[$FeedbackUrl$]").
/// </summary>
public static class TicketTableColumn
{
    /// <summary>Link to the ticket's feedback page.</summary>
    public const string FeedbackUrl = TemplatesVariablesConsts.FeedbackUrl;

    /// <summary>The inline satisfied/unsatisfied feedback form.</summary>
    public const string FeedbackGeneralForm = TemplatesVariablesConsts.FeedbackGeneralForm;
}
