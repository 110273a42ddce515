/*
 * Form data for replacing objects: the selected ids, also as a joined string, and the replacement
 * and destination ids.
 */
using static Mimerex.WebApp.Models.Database.tblDict;
using Mimerex.WebApp.Models.Database;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.ViewModels.AM
{
    public class ReplaceObjectViewModel
    {
        public ReplaceObjectViewModel()
        {
        }
        
        public ReplaceObjectViewModel(IEnumerable<int> ids)
        {
             Ids = ids;
             // For example, ids 4 and 7 give "4,7". The string is built once here and is not
             // updated if Ids changes later.
             Objects = string.Join(",", Ids);
             ReplaceWithId = null;
             MoveOriginToId = null;
        }

        public IEnumerable<int> Ids { get; set; }

        public string Objects { get; set; }

        public int? ReplaceWithId { get; set; }

        public int? MoveOriginToId { get; set; }
    }
}
