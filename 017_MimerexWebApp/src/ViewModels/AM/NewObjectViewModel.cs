/*
 * Describes a request to create new objects of a given command type, with an optional parent,
 * template and ticket.
 */
using Mimerex.API.AM.Model;
using static Mimerex.WebApp.Models.Database.tblDict;
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.ViewModels.AM
{
    public class NewObjectViewModel
    {        
        public NewObjectViewModel() : base()
        {
        }

        /// <summary>
        /// Sets the count to one and turns relation copying off, so callers only need to change
        /// those when they differ.
        /// </summary>
        public NewObjectViewModel(
            NewObjectType commandType,
            int? parentId,
            int? templateId,
            int? ticketId)
        {
            CommandType = commandType;
            ParentId = parentId;
            TemplateId = templateId;
            TicketId = ticketId;
            Count = 1;
            CopyRelations = false;
            CopyRelationsFromId = null;
        }

        /// <summary>
        /// True only for the FromTemplate command type; TemplateId is set separately and is not
        /// checked here.
        /// </summary>
        public bool IsFromTemplate => CommandType == NewObjectType.FromTemplate;

        public NewObjectType CommandType { get; set; }

        public int? ParentId { get; set; }

        public int? TicketId { get; set; }

        public int Count { get; set; }

        public int? TemplateId { get; set; }

        public bool CopyRelations { get; set; }
        public int? CopyRelationsFromId { get; set; }
    }
}
