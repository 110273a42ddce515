/*
 * Tab models for the ticket detail page: each sets the partial view path it renders and a TabName
 * constant, and carries the data that view needs, such as ticket details, a grid, workflow state
 * or assistant data. TicketSolverHistoryModel records solver changes and reconstructs who was
 * solver at a given moment from that history.
 */
using System;
using System.Linq;
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Models.SD.Ticket.Detail;

public class TicketCommunicationTabModel : TicketDetailBaseTabModel
{
    public const string TabName = "communication";
    
    public TicketLogModel TicketLogModel { get; set; }
    public int TicketId { get; set; }

    public TicketCommunicationTabModel(int ticketId, TicketLogModel ticketLogModel)
    {
        TicketId = ticketId;
        TicketLogModel = ticketLogModel;
        
        Path = "~/Views/SD/Ticket/Detail/_Communication.cshtml";
    }
}

public class TicketGeneralTabModel : TicketDetailBaseTabModel
{
    public const string TabName = "general";

    public TicketDetailsModel Ticket { get; set; }

    public TicketGeneralTabModel(TicketDetailsModel ticketModel)
    {
        Ticket = ticketModel;
        Path = "~/Views/SD/Ticket/Detail/_General.cshtml";
    }
}

public class TicketWorkflowTabModel : TicketDetailBaseTabModel
{
    public const string TabName = "workflow";

    public int TicketId { get; set; }
    public bool IsInSolverTeam { get; set; }
    public TicketWorkflowModel WorkflowModel { get; set; }
    public int KbArticlesCount { get; set; }
    public bool ExternalKnowledgeBaseActive { get; set; }
    public int SectionId { get; set; }
    public bool DoNotShowWarningForStatusChange { get; set; }

    /// <summary>
    /// The showInstructions argument is stored in IsInSolverTeam; KbArticlesCount is not set here
    /// and stays 0 until assigned.
    /// </summary>
    public TicketWorkflowTabModel(int ticketId, bool showInstructions, int sectionId, TicketWorkflowModel workflowModel, bool doNotShowWarning, bool isExternalKBActive)
    {
        TicketId = ticketId;
        IsInSolverTeam = showInstructions;
        WorkflowModel = workflowModel;
        SectionId = sectionId;
        DoNotShowWarningForStatusChange = doNotShowWarning;
        ExternalKnowledgeBaseActive = isExternalKBActive;
        
        Path = "~/Views/SD/Ticket/Detail/_Workflow.cshtml";
    }
}

public class TicketRelationsTabModel : TicketDetailBaseTabModel
{
    public const string TabName = "relations";
    public TicketDetailsModel Ticket { get; set; }
    public Mimerex.WebApp.Models.Ticket.TicketRelationsGrid Grid { get; private set; }

    public TicketRelationsTabModel(TicketDetailsModel ticketModel, Mimerex.WebApp.Models.Ticket.TicketRelationsGrid ticketRelationsGrid)
    {
        Ticket = ticketModel;
        Grid = ticketRelationsGrid;
        
        Path = "~/Views/SD/Ticket/Detail/_Relations.cshtml";
    }
}

public class TicketObjectsTabModel : TicketDetailBaseTabModel
{
    public const string TabName = "objects";

    public TicketDetailsModel Ticket { get; set; }
    public Mimerex.WebApp.Models.Ticket.TicketObjectsGrid Grid { get; private set; }

    public TicketObjectsTabModel(TicketDetailsModel ticketModel, Mimerex.WebApp.Models.Ticket.TicketObjectsGrid ticketObjectsGrid)
    {
        Ticket = ticketModel;
        Grid = ticketObjectsGrid;

        Path = "~/Views/SD/Ticket/Detail/_Objects.cshtml";
    }
}

public class TicketApprovalsTabModel : TicketDetailBaseTabModel
{
    public const string TabName = "approvals";

    public TicketDetailsModel Ticket { get; set; }
    public Mimerex.WebApp.Models.Ticket.TicketApprovalsGrid Grid { get; private set; }

    public TicketApprovalsTabModel(TicketDetailsModel ticketModel, Mimerex.WebApp.Models.Ticket.TicketApprovalsGrid approvalsGrid)
    {
        Ticket = ticketModel;
        Grid = approvalsGrid;

        Path = "~/Views/SD/Ticket/Detail/_Approvals.cshtml";
    }
}

public class TicketAssistantTabModel : TicketDetailBaseTabModel
{
    public const string TabName = "assistant";

    public TicketDetailsModel Ticket { get; set; }
    public API.AI.Model.AssistantTicketTabModel? Data { get; set; }

    public TicketAssistantTabModel(TicketDetailsModel ticketModel, API.AI.Model.AssistantTicketTabModel data)
    {
        Ticket = ticketModel;
        Data = data;

        Path = "~/Views/SD/Ticket/Detail/_Assistant.cshtml";
    }
}

public class TicketSolverHistoryModel
{
    public int? NewSolverId { get; set; }
    public int? OldSolverId { get; set; }
    public DateTime ChangeDate { get; set; }

    /// <summary>
    /// Sorts the history by ChangeDate and takes the last change at or before the date, returning
    /// its new solver. A date before the first change returns that change's old solver, and a null
    /// or empty history returns currentSolverId, which is otherwise ignored. Example: changes
    /// null→5 at 10:00 and 5→7 at 12:00 give 5 at 11:00, 7 at 12:00 or later, and null at 9:00.
    /// </summary>
    public static int? SolverIdAt(System.Collections.Generic.IEnumerable<TicketSolverHistoryModel>? history, DateTime date, int? currentSolverId)
    {
        System.Collections.Generic.List<TicketSolverHistoryModel>? ordered = history?.OrderBy(h => h.ChangeDate).ToList();
        if (ordered == null || ordered.Count == 0)
        {
            return currentSolverId;
        }

        TicketSolverHistoryModel? latestBeforeOrAt = null;
        // The loop can stop at the first later record because the list is sorted; OrderBy is
        // stable, so among changes at the same time the last in input order wins.
        foreach (var record in ordered)
        {
            if (record.ChangeDate <= date)
            {
                latestBeforeOrAt = record;
            }
            else
            {
                break;
            }
        }

        if (latestBeforeOrAt == null)
        {
            return ordered[0].OldSolverId;
        }

        return latestBeforeOrAt.NewSolverId;
    }
}
