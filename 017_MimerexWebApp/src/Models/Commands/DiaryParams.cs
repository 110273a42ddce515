/*
 * Carries optional ids that link a diary entry to activities, people, approvals, SLA alerts,
 * relations, ticket changes, nodes and tasks, plus flags for removed or completed states and a row
 * class string; a null id means that link is absent.
 */
namespace Mimerex.WebApp.Models.Commands
{
    public class DiaryParams
    {
        public int? actId { get; set; }
        public int? personId { get; set; }
        public int? personCreateId { get; set; }
        public string rowClass { get; set; }
        public int? approvalId { get; set; }
        public int? slaAlertId { get; set; }
        public int? approvalItemId { get; set; }

        public int? relationId { get; set; }

        public int? ticketChangeId { get; set; }

        public int? ticketId { get; set; }
        public bool relationRemoved { get; set; }

        public int? ticketNodeId { get; set; }
        public bool ticketNodeRemoved { get; set; }

        public int? ticketTaskId { get; set; }
        public bool ticketTaskRemoved { get; set; }
        public bool ticketTaskCompleted { get; set; }
    }
}
