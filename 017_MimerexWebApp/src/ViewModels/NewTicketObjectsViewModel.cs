/*
 * Pairs one object id with a list of sections; the parameterless constructor leaves SectionList
 * null.
 */
using Mimerex.WebApp.Models.Database;
using System.Collections.Generic;

namespace Mimerex.WebApp.ViewModels
{
    public class NewTicketObjectsViewModel
    {
        public int ObjectId { get; set; }

        public List<tHdSection> SectionList { get; set; }

        public NewTicketObjectsViewModel()
        {

        }
    }
}
