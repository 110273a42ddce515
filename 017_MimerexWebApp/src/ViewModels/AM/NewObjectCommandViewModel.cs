/*
 * Lists the new-object commands offered in a context, optionally tied to a ticket, and turns them
 * into context menu items.
 */
using Mimerex.API.AM.Model;
using Mimerex.WebApp.Models.Commands;
using System.Collections.Generic;

namespace Mimerex.WebApp.ViewModels.AM
{
    public class NewObjectCommandViewModel : IContextMenuOptionProvider
    {        
        /// <summary>
        /// Starts empty, so GetContextMenuItems yields nothing until commands are added.
        /// </summary>
        public List<CommandViewModel> Commands { get; set; } = new List<CommandViewModel>();

        public int? TicketId { get; set; }

        public int? SelectedObjectId { get; set; }

        public NewObjectCommandViewModel()
        {
        }

        public NewObjectCommandViewModel(int? ticketId) : this()
        {
            TicketId = ticketId;
        }

        /// <summary>
        /// Lazily yields one menu item per command. Each OnClick calls the client-side function
        /// named after the CommandType enum member; for example, FromTemplate gives
        /// NewObjectCommands.commands.FromTemplate().
        /// </summary>
        public IEnumerable<ContextMenuOptionItem> GetContextMenuItems()
        {
            foreach (var item in Commands)
            {
                yield return new ContextMenuOptionItem
                {
                    Text = item.Name,
                    Icon = item.Icon,
                    OnClick = $"NewObjectCommands.commands.{item.CommandType}()"
                };
            }
        }
    }

    public class CommandViewModel
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Icon { get; set; }

        public NewObjectType CommandType { get; set; }
    }
}
