/*
 * Holds the state of a form that adds products to a software profile: a product grid with its
 * saved state restored, the chosen presence, and two comma-separated product id strings. Every
 * constructor sets ExtendToModalSize and AddProductPurpose and then builds the grid. The int
 * constructor also reads the profile's current direct product ids from the database through
 * GetProductIds into OldProductIds. ProductPresence builds the presence dropdown from
 * liSwPresenceId.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.SWProfiles;
using Mimerex.WebApp.Resources;
using Dapper;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;
using System.Linq;


namespace Mimerex.WebApp.Models.SWProfiles
{
    public class AddProductModel
    {
        public ProductsList ProductsGrid { get; set; }

        public AddProductType AddProductPurpose { get; set; }

        public int liSwPresenceId { get; set; }

        public int liSwProfileId { get; set; }

        public string ProductIds { get; set; }  //new ids, come through the form
        public string OldProductIds { get; set; }  //get from DB

        public bool ExtendToModalSize { get; set; }

        public AddProductModel()
        {
            ExtendToModalSize = true;
            AddProductPurpose = AddProductType.SoftwareProfile;
            SetGrid();
        }

        public AddProductModel(AddProductType purpose)
        {
            ExtendToModalSize = true;
            AddProductPurpose = purpose;
            SetGrid();
        }

        /// <summary>
        /// The id is stored in liSwProfileId, not liSwPresenceId, so no presence option starts
        /// selected.
        /// </summary>
        public AddProductModel(int id)
        {
            liSwProfileId = id;
            OldProductIds = GetProductIds(id);  //get the old products 
            AddProductPurpose = AddProductType.SoftwareProfile;
            ExtendToModalSize = true;
            SetGrid();
        }

        public AddProductModel(bool extendToModalSize)
        {
            ExtendToModalSize = extendToModalSize;
            AddProductPurpose = AddProductType.SoftwareProfile;
            SetGrid();
        }

        /// <summary>
        /// Each call replaces ProductsGrid with a new ProductsList that has views hidden and has
        /// its saved state loaded, so any earlier grid instance is discarded.
        /// </summary>
        public void SetGrid()
        {
            ProductsGrid = new ProductsList();
            ProductsGrid.ShowViews = false;
            ProductsGrid.LoadState();
        }

        /// <summary>
        /// SQL builds the list: each row adds ",id", FOR XML PATH('') joins them, and STUFF removes
        /// the first character, so ids 4 and 9 give ",4,9" and then "4,9". Rows with
        /// liMemberSwProfileId set are excluded, which leaves only directly attached products. With
        /// no rows the concatenation is NULL and the method returns null.
        /// </summary>
        public static string GetProductIds(int id)  //get old products
        {
            using (var scope = ConnectionScope.Get())
            {
                var products = scope.Connection.Query<string>(@"select stuff((
select
	','+cast(liProductId as nvarchar)
from tSwProfileProduct
where liSwProfileId = @ProfileId
and liMemberSwProfileId IS NULL
for xml path('')),1,1,'')",
                    new { ProfileId = id }, scope.Transaction).SingleOrDefault();
                return products;
            }
        }

        /// <summary>
        /// Options are 1 Optional, 2 Obligatory and 3 Forbidden, with the one equal to
        /// liSwPresenceId selected. At the default of 0, none is selected. Each read builds a new
        /// list.
        /// </summary>
        public IEnumerable<SelectListItem> ProductPresence
        {
            get
            {
                var presenceList = new List<SelectListItem>
                {
                    new SelectListItem
                    {
                        Selected = liSwPresenceId == 1,
                        Value = 1.ToString(),
                        Text = Localization.Optional
                    },
                    new SelectListItem
                    {
                        Selected = liSwPresenceId == 2,
                        Value = 2.ToString(),
                        Text = Localization.Obligatory
                    },
                    new SelectListItem
                    {
                        Selected = liSwPresenceId == 3,
                        Value = 3.ToString(),
                        Text = Localization.Forbidden
                    }
                };
                return presenceList;
            }
        }
    }
}
