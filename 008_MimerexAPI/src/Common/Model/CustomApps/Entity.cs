namespace Mimerex.API.Common.Model.CustomApps;

/// <summary>
/// The kind of record an entity command or tab of a custom app belongs to.
/// </summary>
public enum Entity
{
    Ticket,
    Object,
    Generic,
    // The web app's custom tabs name the ticket so.
    SD_Ticket = Ticket,
    // The web app's custom tabs name the ticket so too.
    ServiceDesk = Ticket
}
