/*
 * A flat record for one child ticket: its id, name, section, due and resolved dates, tile type and
 * colour, and the assigned solver and solver group.
 */
using System;

namespace Mimerex.WebApp.Models.SD.Ticket;

public class ChildTicketModel
{
    public int TicketId { get; set; }

    public DateTime? ResolvedDate { get; set; }

    public string TicketName { get; set; }

    public string SectionName { get; set; }

    public DateTime? DueDate { get; set; }

    public int SectionIconId { get; set; }

    public int TileType { get; set; }

    public int TileColor { get; set; }

    public string SolverName { get; set; }

    public int SolverId { get; set; }

    public int SolverGroupId { get; set; }

    public string SolverPortraitHash { get; set; }

    public string SolverGroupName { get; set; }
}
