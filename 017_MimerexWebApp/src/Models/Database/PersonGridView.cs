using Dapper.Contrib.Extensions;
using System;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// A person's cached count of unread tickets in one view (ViewName holds the view's id) of a
    /// grid.
    /// </summary>
    [Table("dbo.PersonGridView")]
    public class PersonGridView
    {
        public int PersonId { get; set; }
        public string GridName { get; set; }
        public string ViewName { get; set; }
        public int? UnreadTicketsCount { get; set; }
        public DateTime? Updated { get; set; }
    }
}
