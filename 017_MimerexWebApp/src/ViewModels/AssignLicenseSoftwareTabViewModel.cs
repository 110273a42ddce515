/*
 * Builds the software tab used when assigning licenses to objects. The requested object ids are
 * resolved by the objects service to computers or computer sets, and the resolved ids, not the raw
 * input, are comma-joined into ObjectIds. When exactly one id remains, its node supplies
 * FirstObjectName and sets IsUser when its class id is 7. One CoverInstallationByLicenseViewModel
 * is then added per product id. Each one gets the single object id, or 0 when zero or several
 * objects resolved.
 */
using Mimerex.API;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.ViewModels
{
    public class AssignLicenseSoftwareTabViewModel
    {
        public string ObjectIds { get; set; }

        public string FirstObjectName { get; set; }

        public string ProductsValue { get; set; }

        public List<CoverInstallationByLicenseViewModel> CoverProduct { get; set; }

        public bool IsPopup { get; set; }

        public bool IsUser { get; set; }

        public AssignLicenseSoftwareTabViewModel()
        {
        }

        public AssignLicenseSoftwareTabViewModel(ISoftwareLicenseService softwareLicenseService,
            IObjectsService objectsService, string objectIds, string productIds)
        {
            CoverProduct = new List<CoverInstallationByLicenseViewModel>();
            // Ids the service does not return are dropped, so the count checked below can differ
            // from the number of ids passed in.
            var objectsComputers = objectsService.GetComputersOrComputerSets(objectIds.ToIntList()).ToList();
            ObjectIds = string.Join(',', objectsComputers);

            if (objectsComputers.Count == 1)
            {
                IObjectService objectService = new ObjectService();
                var tblNode = objectService.GetByIdOrNotExists(objectsComputers.First());
                // A missing node leaves IsUser false and FirstObjectName null.
                if (tblNode != null)
                {
                    IsUser =  (tblNode.lintClassId == 7);
                    FirstObjectName = tblNode.txtName;
                }
            }

            if (!string.IsNullOrEmpty(productIds))
            {
                var products = productIds.ToIntList();
                foreach (var product in products)
                {
                    // IsUser is settled before this loop, so every product model gets the same
                    // value.
                    CoverProduct.Add(new CoverInstallationByLicenseViewModel(softwareLicenseService, product,
                        objectsComputers.Count == 1 ? objectsComputers.First() : 0, IsUser));
                }
            }
        }
    }
}
