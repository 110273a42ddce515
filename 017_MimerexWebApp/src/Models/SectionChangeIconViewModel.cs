/*
 * Holds a selected library icon ID and, when constructed, loads every LibraryIcon row (Id, Name,
 * SystemIcon) ordered by Name with Dapper on the connection and transaction of a scope taken from
 * ConnectionScope.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Dapper;

namespace Mimerex.WebApp.Models
{
    public class SectionChangeIconViewModel
    {
        public string? SelectedLibraryIconId { get; set; }
        public IEnumerable<LibraryIcon> LibraryIcons { get; set; }

        public SectionChangeIconViewModel()
        {
            LibraryIcons = GetLibraryModel();
        }

        private IEnumerable<LibraryIcon> GetLibraryModel()
        {
            using ScopeInfo scope = ConnectionScope.Get();
            return scope.Connection.Query<LibraryIcon>("SELECT Id, Name, SystemIcon FROM LibraryIcon ORDER BY Name", null, scope.Transaction);
        }
    }
}
