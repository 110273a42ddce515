/*
 * Data types for drawing workflow diagrams, with vertices for states and edges for transitions.
 * Each type turns its workflow kind into a display label and a style class name.
 * ProcessDiagramEdge maps a relation type, and for approved edges its order, to a label and style.
 * Its GetEdgeType promotes a transition to the happy path when it leads to the next state in an
 * ordered list. ProcessDiagramVertex maps a state type and approval flag to a style and can append
 * an icon to its name.
 */
using Mimerex.WebApp.Models.Processes;
using System.Collections.Generic;

namespace Mimerex.WebApp.Infrastructure
{
    /// <summary>
    /// Base vertex whose Id is what edges refer to through SourceId and TargetId.
    /// </summary>
    public class DiagramVertex
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class DiagramEdge
    {
        public int SourceId { get; set; }
        public int TargetId { get; set; }
    }

    public class ProcessDiagramEdge : DiagramEdge
    {
        public override string ToString()
        {
            return $"SourceId: {SourceId}, TargetId: {TargetId};";
        }
        public WorkflowDiagramRelationsModel.RelationsType Type { get; set; }
        public int Order { get; set; }
        /// <summary>
        /// Only Approved, Canceled, Expired, Rejected and AutoClose have text; every other type
        /// gets an empty string.
        /// </summary>
        public string Label
        {
            get
            {
                switch (Type)
                {
                    case WorkflowDiagramRelationsModel.RelationsType.Approved:
                        return Resources.Localization.Approved;
                    case WorkflowDiagramRelationsModel.RelationsType.Canceled:
                        return Resources.Localization.Canceled;
                    case WorkflowDiagramRelationsModel.RelationsType.Expired:
                        return Resources.Localization.Expired;
                    case WorkflowDiagramRelationsModel.RelationsType.Rejected:
                        return Resources.Localization.Rejected;
                    case WorkflowDiagramRelationsModel.RelationsType.AutoClose:
                        // Spaces become HTML line breaks so a multi-word label is drawn on several
                        // lines, which requires the consumer to render the label as HTML.
                        return Resources.Localization.AutoTransit.Replace(" ", "<br />");
                    default:
                        return "";
                }
            }
        }
        /// <summary>
        /// Rejected, Canceled and Expired share one style, and types without a case get an empty
        /// string.
        /// </summary>
        public string Style
        {
            get
            {
                switch (Type)
                {
                    case WorkflowDiagramRelationsModel.RelationsType.Approved:
                        // Approved edges with an Order of 2000 or more take the normal style:
                        // Order 1500 gives approvedEdge, while 2000 gives normalEdge.
                        if (Order >= 2000)
                            return "normalEdge";
                        else
                            return "approvedEdge";
                    case WorkflowDiagramRelationsModel.RelationsType.Rejected:
                    case WorkflowDiagramRelationsModel.RelationsType.Canceled:
                    case WorkflowDiagramRelationsModel.RelationsType.Expired:
                        return "approvalEdge";
                    case WorkflowDiagramRelationsModel.RelationsType.Normal:
                        return "normalEdge";
                    case WorkflowDiagramRelationsModel.RelationsType.ToALL:
                        return "allEdge";
                    case WorkflowDiagramRelationsModel.RelationsType.HappyPath:
                        return "happyEdge";
                    case WorkflowDiagramRelationsModel.RelationsType.AutoClose:
                        return "autoClose";

                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Decides the drawn type of an edge from its relation and the ordered state ids in
        /// vertices. An edge with Order at most 1000 that is not an approval and whose end state
        /// directly follows its begin state becomes HappyPath, unless it is AutoClose; any other
        /// edge keeps its RelationType. Example: with vertices [10, 20, 30], a Normal edge 20→30 of
        /// Order 500 becomes HappyPath, while 20→10, or any edge starting at the last entry 30,
        /// stays as it is.
        /// </summary>
        internal static WorkflowDiagramRelationsModel.RelationsType GetEdgeType(WorkflowDiagramRelationsModel current, List<int> vertices)
        {
            var currentOrderIndex = vertices.IndexOf(x => x == current.BeginTicketStateId);
            // The Count check keeps the next-entry lookup inside the list for an edge that starts
            // at the last state.
            if (current.Order <= 1000 && !current.IsApproval() && vertices.Count > currentOrderIndex + 1)
            {
                var nextTicketStateCandidate = vertices[currentOrderIndex + 1];

                if (nextTicketStateCandidate == current.EndTicketStateId && current.RelationType != WorkflowDiagramRelationsModel.RelationsType.AutoClose)
                    return WorkflowDiagramRelationsModel.RelationsType.HappyPath;
                else
                    return current.RelationType;
            }

            return current.RelationType;
        }
    }

    /// <summary>
    /// Vertex for one workflow state, carrying its kind, owning process and the flags that select
    /// its styling.
    /// </summary>
    public class ProcessDiagramVertex : DiagramVertex
    {
        public WorkflowDiagramRelationsModel.StateType Type { get; set; }
        public int ProcessId { get; set; }
        public bool ToAllStates { get; set; }
        public bool Approval { get; set; }
        /// <summary>
        /// Returns Name alone, or, when ToAllStates is set, Name followed by a line break and an
        /// icon element titled with the localized text; the result is HTML markup.
        /// </summary>
        public string StyledName
        {
            get
            {
                if (ToAllStates)
                    return Name + "<br/><div class=\"workflow-diagram-icon fabric-icon__black icon-ic_fluent_iot_20_regular\" title=\"" + Resources.Localization.TransitToAllStates + "\"></div>";

                return Name;
            }
        }

        public int Order { get; set; }
        /// <summary>
        /// Each of the three state types has a plain and an approval variant chosen by Approval,
        /// and an unknown type yields an empty string.
        /// </summary>
        public string Style
        {
            get
            {
                switch (Type)
                {
                    case WorkflowDiagramRelationsModel.StateType.NewOrClose:
                        if (!Approval)
                            return "endStateStyle";
                        else
                            return "endApprovalStateStyle";
                    case WorkflowDiagramRelationsModel.StateType.Common:
                        if (!Approval)
                            return "commonStyle";
                        else
                            return "commonApprovalStateStyle";
                    case WorkflowDiagramRelationsModel.StateType.Uncommon:
                        if (!Approval)
                            return "uncommonStyle";
                        else
                            return "uncommonApprovalStateStyle";
                    default:
                        return "";
                }
            }
        }
        public override string ToString()
        {
            return $"Id: {Id}, Name: {Name};";
        }
    }
}
