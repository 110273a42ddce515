/*
 * Supplies the context-menu entries for choosing a ticket tag, either for one ticket or, without a
 * ticket id, for several tickets.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models
{
    public class TicketTagTypes : IContextMenuOptionProvider
    {
        public IEnumerable<TicketTagType> TagTypes { get; set; }
        public int? SelectedTypeId { get; set; }
        public int? TicketId { get; set; }
        /// <summary>
        /// Resolved from the DI container on each access; the constructor uses it once to load the
        /// tag types visible to the current person.
        /// </summary>
        private ITicketService ticketService => DIContainerAccessor.Get<ITicketService>();

        public TicketTagTypes(int? selectedTypeId, int? ticketId = null)
        {
            TagTypes = ticketService.GetTicketTagTypes(PersonPrincipal.CurrentPerson);
            SelectedTypeId = selectedTypeId;
            TicketId = ticketId;
        }

        public IEnumerable<ContextMenuOptionItem> GetContextMenuItems()
        {
            // The id is written into the JavaScript call as text, so a missing ticket becomes the
            // token null, as in setTicketTag(null, 5, null).
            string ticketIdStr = TicketId == null ? "null" : TicketId.Value.ToString();
            bool isSingleTicket = TicketId != null;
            foreach (TicketTagType tagType in TagTypes)
            {
                bool selected = isSingleTicket && SelectedTypeId == tagType.id;
                yield return new ContextMenuOptionItem
                {
                    Text = tagType.Name,
                    Color = tagType.Color,
                    OnClick = $"setTicketTag(null, {tagType.id}, {ticketIdStr})",
                    Selected = selected,
                    Selectable = true
                };
            }

            // The separator and the remove entry appear only for a single ticket that already has
            // a tag; the remove entry passes tag id 0.
            if (isSingleTicket && SelectedTypeId != null)
            {
                yield return new ContextMenuOptionItem { IsSeparator = true };
                yield return new ContextMenuOptionItem
                {
                    Text = Localization.RemoveTag,
                    OnClick = "setTicketTag(null, 0, " + ticketIdStr + ")",
                    Icon = "dismiss_20_regular"
                };
            }
        }
    }
}
