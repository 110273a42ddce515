/*
 * Base for bulk actions on several tickets chosen by a comma-separated id string. The id string is
 * de-duplicated, then FillList loads the matching tickets and keeps those that pass the removal
 * filter. The count, tooltip and signature all read that list, and subclasses supply Execute. A
 * nested exception ties a validation message to one ticket id.
 */
using Mimerex.API.SD.Exceptions;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Database;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Bulk action (Problem, Incident, Move, Assign)
    /// </summary>
    public abstract class TicketsActionModel
    {
        /// <summary>
        /// Rebuilt from scratch by each FillList call, so it reflects TicketIds at the time of the
        /// last fill.
        /// </summary>
        public List<tHdTicket> TicketList;

        private string _TicketIds;

        public abstract void Execute();

        [Key]
        public string TicketIds
        {
            get
            {
                return this._TicketIds;
            }
            set
            {
                this._TicketIds = value;
            }
        }

        public WorkTimeCostModel Cost { get; set; }

        public TicketsActionModel()
        {
            // The parameterless constructor leaves the list empty and does not call FillList.
            TicketIds = "";
            TicketList = new List<tHdTicket>();
        }

        public TicketsActionModel(string ticketIds, FillTicketList option)
        {
            // Duplicate ids are dropped, so "5,7,5" reduces to two ids. Ids are compared as text,
            // so "5" and " 5" count as different ids.
            var number = ticketIds.Split(',')?.Distinct() ?? new List<string>();
            TicketIds = String.Join(",", number);

            FillList(option);
        }

        public void FillList(FillTicketList option = FillTicketList.All)
        {
            TicketList = new List<tHdTicket>();
            // A blank id string gives an empty list without a database call.
            if(string.IsNullOrWhiteSpace(TicketIds))
            {
                return;
            }

            var tickets = tHdTicket.GetSelectedList(TicketIds);

            // Null entries from the lookup are skipped, and the option then filters on the removal
            // date. OnlyNotRemoved keeps tickets without a removal date, OnlyRemoved keeps those
            // with one, and All or any other value keeps every ticket.
            foreach (var t in tickets)
            {
                if(t != null)
                {
                    switch (option)
                    {
                        case FillTicketList.All:
                            TicketList.Add(t);
                            break;
                        case FillTicketList.OnlyNotRemoved:
                            if (!t.dHdTicketRemoved.HasValue)
                            {
                                TicketList.Add(t);
                            }
                            break;
                        case FillTicketList.OnlyRemoved:
                            if (t.dHdTicketRemoved.HasValue)
                            {
                                TicketList.Add(t);
                            }
                            break;
                        default:
                            TicketList.Add(t);
                            break;
                    }
                }
            }
        }

        public int GetTicketCount()
        {
            return TicketList.Count;
        }

        /// <summary>
        /// Get tooltip informations
        /// </summary>
        /// <returns></returns>
        public string GetHTMLTooltip()
        {
            StringBuilder sb = new StringBuilder();

            foreach (tHdTicket t in TicketList)
            {
                sb.AppendLine(t.ToString());

                // Once the text passes 512 characters, it is cut to 509 characters and "..." is
                // appended, so the tooltip is 512 characters long. For example, 530 characters
                // give the first 509 plus "...". The check runs after each ticket, so a short list
                // is returned whole.
                if (sb.Length > 512)
                {
                    int textTrim = 512 - "...".Length;
                    return sb.ToString().Substring(0, textTrim) + "...";
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Return default person e-mail signature (html)
        /// </summary>
        public string Signature => TicketList?.Count > 0 ? PersonPrincipal.CurrentPerson.DefaultEmailSignatureHtml(TicketList.First()?.iHdTicketId ?? 0) : string.Empty;

        /// <summary>
        /// Carries the id of the ticket that failed validation along with the message, which is
        /// either plain or built from a format and its arguments.
        /// </summary>
        public class TicketsActionValidationException : ValidationException
        {
            public int TicketId { get; private set; }

            public TicketsActionValidationException(int ticketId, string message) : base(message)
            {
                TicketId = ticketId;
            }

            public TicketsActionValidationException(int ticketId, string format, params object[] args) : base(format, args)
            {
                TicketId = ticketId;
            }
        }
    }
}
