/*
 * Holds the form state for adding a product installation to one or more computers. The service
 * constructor turns the comma-separated object IDs into computer IDs through
 * GetComputersOrComputerSets and stores them back as a comma-joined string. It looks up a display
 * name only when exactly one computer results, and keeps the product IDs as given.
 * GetProductListInitialValues later turns ProductIds into suggestion entries by loading each
 * product.
 */
using Mimerex.API;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.AM.Product;
using Mimerex.WebApp.Service.AM.Interfaces;

namespace Mimerex.WebApp.ViewModels
{
    public class AddInstallationViewModel
    {
        public string? ObjectIdsString { get; set; }

        public string? FirstObjectName { get; set; }

        public string? ProductIds { get; set; }

        public string? Note { get; set; }

        public bool IsPopup { get; set; }

        public List<SuggestProductModel> InitialProducts { get; set; } = new List<SuggestProductModel>();

        public int? ProductId { get; set; }

        public AddInstallationViewModel()
        {
        }

        public AddInstallationViewModel(IObjectsService objectsService, string objectIds, string productIds)
        {
            // The list returned by the service, not the parsed input, is what gets joined into
            // ObjectIdsString.
            List<int> computerIds = objectsService.GetComputersOrComputerSets(objectIds.ToIntList()).ToList();

            ObjectIdsString = string.Join(',', computerIds);
            // FirstObjectName stays null when zero or several computers result.
            if (computerIds.Count == 1)
            {
                FirstObjectName = API.AM.Object.GetById(PersonPrincipal.CurrentPersonId, computerIds.First()).txtName;
            }
            ProductIds = productIds;
        }

        public IEnumerable<SuggestProductModel> GetProductListInitialValues()
        {
            var initialProducts = new List<SuggestProductModel>();
            List<int> productIdsList = ProductIds.ToIntList();
            // One product lookup is made per ID, in list order, and each entry carries that
            // product's validity flag.
            foreach (int productId in productIdsList)
            {
                var product = API.AM.Product.GetById(productId);

                initialProducts.Add(new SuggestProductModel { Id = productId, Name = product.FullName, Valid = product.bolValid });
            }

            return initialProducts;
        }
    }
}
