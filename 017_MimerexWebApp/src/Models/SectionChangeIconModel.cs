/*
 * Backs an icon picker: constructing the model loads every library icon, sorted by name, alongside
 * the chosen icon id.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Dapper;
using System.Collections.Generic;
using System.Web;

namespace Mimerex.WebApp.Models
{
    public class SectionChangeIconModel
    {
        public string SelectedLibraryIconId { get; set; }
        public IEnumerable<LibraryIcon> LibraryIcons { get; set; }
        public SectionChangeIconModel()
        {
            LibraryIcons = GetLibraryModel();
        }

        private IEnumerable<LibraryIcon> GetLibraryModel()
        {
            using (var scope = ConnectionScope.Get())
            {
                // Dapper buffers results by default, so the rows are read before the scope is
                // disposed.
                return scope.Connection.Query<LibraryIcon>("SELECT Id, Name, SystemIcon FROM LibraryIcon ORDER BY Name", transaction: scope.Transaction);
            }              
        }
    }
}
