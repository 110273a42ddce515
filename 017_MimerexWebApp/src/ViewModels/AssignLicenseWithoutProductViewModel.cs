/*
 * Prepares the assign-license dialog when no product is chosen. With exactly one object id, it
 * reads that node directly for the current person and takes its name and id. It sets
 * UserLicenseOnly when the node's class id is 7. With any other count, including zero, the ids are
 * resolved through the objects service to computers or computer sets and comma-joined.
 * InitialLicenses starts as an empty list.
 */
using Mimerex.API;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.AM.Licenses;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.ViewModels
{
    public class AssignLicenseWithoutProductViewModel
    {
        public string ObjectIds { get; set; }

        public string FirstObjectName { get; set; }

        public int? LicenseId { get; set; }

        public string AssignLicenseIds { get; set; }

        public string AssignLicenseItemIds { get; set; }

        public bool IsPopup { get; set; }

        public bool UserLicenseOnly { get; set; }

        public List<SuggestLicenseModel> InitialLicenses { get; set; } = new List<SuggestLicenseModel>();

        public AssignLicenseWithoutProductViewModel()
        {
        }

        public AssignLicenseWithoutProductViewModel(IObjectsService objectsService, string objectIds)
        {
            var objects = objectIds.ToIntList();
            if (objects.Count == 1)
            {
                // This single-object path skips the computer filter, so a non-computer node's id
                // is kept as given.
                var tblNode = Mimerex.API.AM.Object.GetById(PersonPrincipal.CurrentPersonId, objects.First());
                UserLicenseOnly = tblNode.lintClassId == 7;
                FirstObjectName = tblNode.txtName;
                ObjectIds = tblNode.intNodeId.ToString();
            }
            else
            {
                // Ids the service does not return as computers or computer sets are dropped.
                var objectsComputers = objectsService.GetComputersOrComputerSets(objects).ToList();
                ObjectIds = string.Join(',', objectsComputers);
            }
        }
    }
}
