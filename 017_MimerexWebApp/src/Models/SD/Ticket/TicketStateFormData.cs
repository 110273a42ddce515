using System;
using System.Collections.Generic;
using Mimerex.WebApp.Models.Admin.FormEditor;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.SD.Ticket.TicketRelation;

namespace Mimerex.WebApp.Models.SD.Ticket;

/// <summary>
/// Data for a ticket state form (full column definitions, sections, custom columns).
/// </summary>
public class TicketStateFormData
{
    /// <summary>Custom column values for the form.</summary>
    public CustomColumns FormCustomColumns { get; init; }

    /// <summary>Full column definitions for the form editor.</summary>
    public IReadOnlyList<NewTicketFormColumnExtended> Columns { get; init; } =
        Array.Empty<NewTicketFormColumnExtended>();

    /// <summary>Section tree for the form.</summary>
    public List<NewTicketFormSectionModel> Sections { get; init; } = [];

    /// <summary>Name of the Objects field.</summary>
    public string ObjectsFieldName { get; init; }
}
