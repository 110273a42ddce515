/*
 * Sets up a license picker for one product. The product id, the computer ids and the
 * user-license-only flag all go to the grid, which supplies the rows.
 */
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM;
using Mimerex.WebApp.Models.AM.SoftwareLicenses;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Infrastructure;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.AM;

namespace Mimerex.WebApp.ViewModels
{
    public class LicenseSelectorViewModel
    {
        public int ProductId { get; set; }
        public bool MultipleSelection { get; set; }
        public AssignLicenseSelectorGrid Grid { get; set; }

        public LicenseSelectorViewModel() { }

        public LicenseSelectorViewModel(int productId, string computerIds, bool multipleSelection, bool userLicenseOnly = false)
        {
            ProductId = productId;
            MultipleSelection = multipleSelection;
            // computerIds is passed to the grid as the same raw string it arrived as.
            Grid = new AssignLicenseSelectorGrid(productId, computerIds, userLicenseOnly);
        }
    }
}
