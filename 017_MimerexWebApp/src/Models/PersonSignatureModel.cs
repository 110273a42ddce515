/*
 * Wraps a PersonSignatureGrid for a view. Creating the model builds the grid, which declares its
 * columns and loads its saved state at once.
 */
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Html;

namespace Mimerex.WebApp.Models
{
    public class PersonSignatureModel
    {
        public PersonSignatureGrid Grid { get; set; }

        public PersonSignatureModel() 
        {
            Grid = new PersonSignatureGrid();
        }
    }
}
