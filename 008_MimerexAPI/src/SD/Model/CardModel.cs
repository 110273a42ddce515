using System.Collections.Generic;

namespace Mimerex.API.SD.Model;

/// <summary>
/// A Teams notification card. TeamsNotificationService serializes it to JSON and posts it to
/// the add-in's api/notification endpoint; custom cards may also arrive as JSON from callers.
/// </summary>
public class CardModel
{
    /// <summary>For JSON deserialization of custom cards.</summary>
    public CardModel()
    {
    }

    public CardModel(string title, CardType type, int localeId)
    {
        Title = title;
        Type = type;
        LocaleId = localeId;
    }

    public string Title { get; set; }

    public CardType Type { get; set; }

    /// <summary>Locale the add-in localizes the card's own texts in (e.g. 1033).</summary>
    public int LocaleId { get; set; }

    public string Text { get; set; }

    /// <summary>Tile colour, "#RRGGBB".</summary>
    public string IconBackgroundHex { get; set; }

    /// <summary>Library icon id, or null for none.</summary>
    public int? IconId { get; set; }

    /// <summary>0 when the card is not about one ticket.</summary>
    public int TicketId { get; set; }

    /// <summary>Act the card points to; 0 for none.</summary>
    public int ActId { get; set; }

    /// <summary>Service (section) id; 0 for none.</summary>
    public int SectionId { get; set; }

    public string ButtonText { get; set; }

    public string ButtonLink { get; set; }

    /// <summary>Tickets listed by a summary card.</summary>
    public List<BasicTicketInfo> Tickets { get; set; } = new List<BasicTicketInfo>();

    /// <summary>Teams conversation the card goes to; set just before sending.</summary>
    public string ConversationId { get; set; }

    /// <summary>Entra tenant of the bot application; set just before sending.</summary>
    public string TenantId { get; set; }
}
