/*
 * Loads the states and transitions of one process and turns them into mxGraph-style cell XML for a
 * workflow diagram. The constructor stores the process id and calls LoadRelations, which fills
 * Vertices and Edges from the database. GenerateDiagramXml only reads those lists, so it depends
 * on that load having run first. The edges refer to vertices by state id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;

namespace Mimerex.WebApp.Models.Processes;

public class WorkflowDiagramModel
{
    public int ProcessId { get; set; }

    /// <summary>
    /// List of vertices
    /// </summary>
    public List<ProcessDiagramVertex> Vertices { get; set; } = new List<ProcessDiagramVertex>();

    /// <summary>
    /// List of edges
    /// </summary>
    public List<ProcessDiagramEdge> Edges { get; set; } = new List<ProcessDiagramEdge>();

    /// <summary>
    /// The id has to be assigned before LoadRelations, because both of its queries bind ProcessId.
    /// </summary>
    public WorkflowDiagramModel(int processId)
    {
        ProcessId = processId;
        LoadRelations();
    }
    /// <summary>
    /// Each vertex becomes an mxCell with a fixed 200 by 50 geometry, and each edge becomes an
    /// mxCell whose source and target attributes hold state ids that match the vertex id
    /// attributes. XAttribute throws on a null value, so StyledName, Style and Label must be
    /// non-null. The result is a single unformatted line.
    /// </summary>
    public string GenerateDiagramXml()
    {
        var xml = new XElement("root",
            Vertices.Select(v =>
                new XElement("mxCell",
                    new XAttribute("id", v.Id),
                    new XAttribute("order", v.Order),
                    new XAttribute("processId", v.ProcessId),
                    new XAttribute("value", v.StyledName),
                    new XAttribute("vertex", 1),
                    new XAttribute("style", v.Style),
                    new XElement("mxGeometry",
                        new XAttribute("width", 200),
                        new XAttribute("height", 50),
                        new XAttribute("as", "geometry"))
                )
            ),
            Edges.Select(e =>
                new XElement("mxCell",
                    new XAttribute("edge", 1),
                    new XAttribute("source", e.SourceId),
                    new XAttribute("target", e.TargetId),
                    new XAttribute("label", e.Label),
                    new XAttribute("style", e.Style),
                    new XElement("mxGeometry",
                        new XAttribute("relative", 1),
                        new XAttribute("as", "geometry"))
                )
            )
        );

        return xml.ToString(SaveOptions.DisableFormatting);
    }

    /// <summary>
    /// Vertices is replaced with the query result. Edges are appended to the existing list, so
    /// calling this twice would duplicate them.
    /// </summary>
    private void LoadRelations()
    {
        
        using var scope = ConnectionScope.Get();
        // Type is 0 for TicketStateBehaviorId 1 or 11. Otherwise it is 1 when Order is below 4000
        // and 2 when it is not, so a state with behavior 2 and Order 3500 gets Type 1. ToAllStates
        // is 1 only for TransitToAllStates states with behavior other than 11, and, for behavior
        // 3, only when CloseAfterSolution is 0.
        const string queryVertices = @"
select 
	id Id, 
	TicketTypeId ProcessId,
	TicketState Name, 
	[Order], 
	IsApprovalState Approval,
	case 
	when TransitToAllStates = 1 and TicketStateBehaviorId != 11 and (TicketStateBehaviorId != 3 or CloseAfterSolution = 0) then 1  
	else 0 end as ToAllStates,
	case 
	when TicketStateBehaviorId = 1 or TicketStateBehaviorId = 11 then 0 
	when [Order] < 4000 then 1  
	else 2 end as Type
	from TicketState where TicketTypeId = @processId and Removed is null 
Order by [Order]
";

        Vertices = scope.Connection.Query<ProcessDiagramVertex>(queryVertices, new { processId = ProcessId }, scope.Transaction).ToList();

        // The query merges three sources of edges. The first takes explicit TicketStateRelation
        // rows of states that do not transit to all states, with RelationType 7 when the source
        // has CloseAfterSolution and 0 otherwise. The second pairs each TransitToAllStates state
        // with every other state of the process whose Order is below 5000, filtered by behavior
        // and typed 7 or 5. The third uses UNPIVOT to turn the four outcome columns of approval
        // states into typed rows 1 to 4, and UNPIVOT skips NULL columns.
        const string queryRelations = @"
select TSR.BeginTicketStateId, TSR.EndTicketStateId, TS.[Order], case when TS.CloseAfterSolution = 1 then 7 else 0 end as RelationType from TicketStateRelation TSR 
left join TicketState TS on TS.id = TSR.BeginTicketStateId
where TS.TicketTypeId = @processId and TS.Removed is null and (TS.IsApprovalState != 1 or TS.OnApprovalStateId is NULL) and TS.TransitToAllStates = 0

union all

select TS.id BeginTicketStateId, TS2.id EndTicketStateId, TS.[Order],
case when TS.TicketStateBehaviorId = 3 and TS2.TicketStateBehaviorId = 11 and TS.CloseAfterSolution = 1 then 7 else 5 end as RelationType 
from TicketState TS
right join TicketState TS2 on TS2.TicketTypeId = TS.TicketTypeId  
where TS.TicketTypeId = @processId and TS.TransitToAllStates = 1 and TS.id !=TS2.id and TS.Removed is null and TS.[Order] < 5000 and TS2.[Order] < 5000 and 
TS.TicketStateBehaviorId != 11 and 
((TS2.TicketStateBehaviorId != 11 and TS.TicketStateBehaviorId != 3) or (TS.TicketStateBehaviorId = 3 and TS2.TicketStateBehaviorId = 11 and TS.CloseAfterSolution = 1) or (TS.TicketStateBehaviorId = 3 and TS.CloseAfterSolution = 0))

union all

select TS.BeginTicketStateId, TS.EndTicketStateId, TS.[Order], TS.RelationType from (
	select TicketState, id BeginTicketStateId, endTicketStateId EndTicketStateId, [Order], 
	case 
	when relationType = 'OnRejectedStateId' then 1  
	when relationType = 'OnApprovalStateId' then 2  
	when relationType = 'OnCanceledStateId' then 3  
	when relationType = 'OnExpiredStateId' then 4 end
	RelationType
	from TicketState TS
	unpivot
	(
	  endTicketStateId
	  for relationType in (OnRejectedStateId, OnApprovalStateId, OnCanceledStateId, OnExpiredStateId)
	) unpiv where TicketTypeId = @processId and IsApprovalState = 1  and Removed is null
) TS  
left join TicketState TS2 on TS.EndTicketStateId = TS2.id
Where TS.[Order] < 5000 and TS2.[Order] < 5000
order by [Order]";
        

        // Each row's edge type comes from GetEdgeType, which is given the row and the ids of the
        // loaded vertices. Edges typed ToALL are dropped and never drawn.
        var relations = scope.Connection.Query<WorkflowDiagramRelationsModel>(queryRelations, new { processId = ProcessId }, scope.Transaction);
        foreach (var item in relations)
        {
            var edge = new ProcessDiagramEdge()
            {
                SourceId = item.BeginTicketStateId,
                TargetId = item.EndTicketStateId,
                Order = item.Order,
                Type = ProcessDiagramEdge.GetEdgeType(item, Vertices.Select(x => x.Id).ToList())
            };

            if (edge.Type != WorkflowDiagramRelationsModel.RelationsType.ToALL)
            {
                Edges.Add(edge);
            }
        }

    }
}
