/*
 * Merges a set of selected tickets into one target ticket. The ticketIds constructor moves tickets
 * under approval into InvalidTicketList and takes the lowest-id remaining ticket as the default
 * target, leaving the others as sources. On submit, ParseSourceTickets builds a distinct id list
 * from SourceTicketIds and reloads TicketList. MergingIntoItself and Execute both read that list,
 * so ParseSourceTickets must run first.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Mimerex.WebApp.Models
{
    public class TicketsMergeModel : TicketsActionModel
    {
        [Display(ResourceType = typeof(Resources.Localization), Name = "MergeToTicket")]
		public int? MergeToTicketId { get; set; }
		[Display(ResourceType = typeof(Resources.Localization), Name = "Tickets")]
		public int? SourceTicketId { get; set; }
        public string SourceTicketIds { get; set; }
		public List<int> SourceTicketIdsList { get; set; }
		public tHdTicket MergeToTicket
		{
			get
			{
				return _mergeToTicket;
			}
			set
			{
				// Keeps MergeToTicketId in step with the ticket that is assigned.
				MergeToTicketId = value.iHdTicketId;
				_mergeToTicket = value;
			}
		}
		public IEnumerable<tHdTicket> InvalidTicketList { get; set; }
		public bool ShowCyclicRelationsWarning { get; set; }
		public bool RemoveRelations { get; set; }

		private tHdTicket _mergeToTicket;

        public TicketsMergeModel() : base()
		{
			InvalidTicketList = new List<tHdTicket>();
			SourceTicketIds = string.Empty;
			ShowCyclicRelationsWarning = false;
			RemoveRelations = false;
		}

        public TicketsMergeModel(string ticketIds) : base(ticketIds, FillTicketList.OnlyNotRemoved)
		{
			InvalidTicketList = new List<tHdTicket>();
			SourceTicketIds = string.Empty;
			ShowCyclicRelationsWarning = false;
			RemoveRelations = false;
			FilterOutTicketsInApproval();
			SetDefaultMergeToRequest();
		}

		public void SetDefaultMergeToRequest()
		{
			// For ids 12, 7 and 30 the target becomes 7 and the sources stay 12 and 30; an empty
			// list leaves the target unset.
			var ticket = TicketList.OrderBy(t => t.iHdTicketId).FirstOrDefault();
			if (ticket != null)
			{
				MergeToTicket = ticket;
				TicketList.Remove(ticket);
			}
		}

		public void FilterOutTicketsInApproval()
		{
			// ToList copies the matches first, so removing them from TicketList does not disturb
			// the enumeration.
			InvalidTicketList = TicketList.Where(t => t.ApprovalId != null).ToList();
			foreach (var ticket in InvalidTicketList)
			{
				TicketList.Remove(ticket);
			}
		}
		
		public bool ParseSourceTickets()
		{
			if (string.IsNullOrEmpty(SourceTicketIds))
			{
				TicketIds = null;
				FillList(FillTicketList.All);
				return false;
			}
			SourceTicketIdsList = new List<int>();
			foreach (var strId in SourceTicketIds.Split(','))
			{
				// int.Parse throws FormatException for a non-numeric or empty entry, such as the
				// middle entry of "1,,2".
				var id = int.Parse(strId);
				SourceTicketIdsList.Add(id);
			}
			// Input "5,3,5" becomes [5, 3] and TicketIds "5,3".
			SourceTicketIdsList = SourceTicketIdsList.Distinct().ToList();
            TicketIds = string.Join(",", SourceTicketIdsList);
			FillList(FillTicketList.All);
			return true;
		}

		public bool MergingIntoItself()
		{
            if (MergeToTicketId == null)
                return false;

            return SourceTicketIdsList.Contains(MergeToTicketId.Value);
		}

        public override void Execute()
        {
            API.SD.Tickets.Merge(SourceTicketIdsList, MergeToTicketId.Value, RemoveRelations);
        }
    }
}
