/*
 * Sets up the software licenses grid, optionally narrowed to one object and one product. The
 * object id is kept only if its node exists and either its class id is 7 or the objects service
 * returns it as a computer or computer set. The product id is kept only if the product is found.
 * The grid receives null for any id that was not kept.
 */
using Mimerex.API.AM;
using Mimerex.WebApp.Models.AM.SoftwareLicenses;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.ViewModels
{
    public class SoftwareLicensesViewModel
    {
        public int? ObjectId { get; set; }

        public int? ProductId { get; set; }

        public string ObjectName { get; set; }

        public bool IsObjectComputer { get; set; }

        public string ProductName { get; set; }

        public SoftwareLicensesGrid Grid { get; set; }



        public SoftwareLicensesViewModel(IObjectsService objectsService, int? objectId, int? productId)
        {
            if (objectId.HasValue)
            {
                IObjectService objectService = new ObjectService();
                var node = objectService.GetByIdOrNotExists(objectId.Value);
                if (node != null)
                {
                    // A non-empty result marks the object as a computer or computer set. A node
                    // accepted only through class id 7 leaves IsObjectComputer false.
                    var isComputerSet = objectsService.GetComputersOrComputerSets(new List<int> { objectId.Value }).Any();
                    if (node.lintClassId == 7 || isComputerSet)
                    {
                        ObjectId = objectId;
                        ObjectName = node.txtName;
                        IsObjectComputer = isComputerSet;
                    }
                }
            }
            if (productId.HasValue)
            {
                var product = Mimerex.API.AM.Product.GetById(productId.Value);
                if (product != null)
                {
                    ProductName = product.FullName;
                    ProductId = productId;
                }
            }

            // Uses the checked properties rather than the raw arguments, so rejected ids reach the
            // grid as null.
            Grid = new SoftwareLicensesGrid(ObjectId, ProductId);
        }
    }
}
