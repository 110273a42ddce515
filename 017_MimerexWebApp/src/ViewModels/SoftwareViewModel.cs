/*
 * Builds the software overview page, with its filter values, the current user's rights and the
 * grid. The organizations the user can access decide whether the organization filter is shown. For
 * a user who is not an AM admin, they also supply a default organization when none was given. That
 * organization's display name is then looked up, and the grid is built from the final filter
 * values.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.AM.SoftwareLicenses;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;

namespace Mimerex.WebApp.ViewModels
{
    public class SoftwareViewModel
    {
        public string CostCenter { get; set; }
        public int? OrganizationId { get; set; }
        public string Organization { get; set; }
        public string SearchedText { get; set; }

        public SoftwareGrid Grid { get; set; }
        public bool IsUserAMAdmin { get; set; }
        public bool CanModify { get; set; }
        public bool ShowOrgFilter { get; set; }

        public SoftwareViewModel(
            string costCenter,
            int? organizationId,
            string searchedText,
            ISoftwareLicenseService softwareLicenseService)
        {
            CostCenter = costCenter;
            OrganizationId = organizationId;
            SearchedText = searchedText;

            IEnumerable<int> accessableOrganizations = softwareLicenseService.GetOrganizationsUserHasRightsTo(false);

            // A null list hides the filter here; SoftwareFilterViewModel shows it when the list is
            // null.
            ShowOrgFilter = accessableOrganizations != null ? accessableOrganizations.Count() > 1 : false;
            if (!PersonPrincipal.CurrentPerson.IsAMAdmin())
            {
                // For a non-admin with no organization chosen, the first accessible organization
                // is chosen, so the grid and the name below are limited to it.
                if (!this.OrganizationId.HasValue && accessableOrganizations.Any())
                {
                    OrganizationId = accessableOrganizations.FirstOrDefault();
                }
            }
            // The name is looked up only when an organization id is set, whether it was given or
            // filled in above.
            if (OrganizationId.HasValue)
            {
                IObjectService objectService = new ObjectService();
                Organization = objectService.GetAmOrganizationName(OrganizationId.Value);
            }
            IsUserAMAdmin = PersonPrincipal.CurrentPerson.IsAMAdmin();
            CanModify = PersonPrincipal.CurrentPerson.UserCanModifyAnyLicenses();
            // The grid gets the organization id after the default has been applied, not the one
            // passed in.
            Grid = new SoftwareGrid(CostCenter, OrganizationId, SearchedText);
        }
    }
}
