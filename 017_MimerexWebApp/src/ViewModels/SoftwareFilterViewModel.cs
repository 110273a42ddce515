/*
 * Holds the values for the software filter and decides whether the organization filter should be
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.ViewModels
{
    public class SoftwareFilterViewModel
    {
        public string CostCenter { get; set; }
        public int? OrganizationId { get; set; }
        public bool ShowOrgFilter { get; set; }

        public SoftwareFilterViewModel(string costCenter, int? organizationId, IEnumerable<int> accessableOrganizations)
        {
            CostCenter = costCenter;
            OrganizationId = organizationId;

            // && binds tighter than ||, so the filter shows when the list is null or has more than
            // one entry. Example: one accessible organization hides it.
            ShowOrgFilter = accessableOrganizations != null && accessableOrganizations.Count() > 1 || accessableOrganizations == null;
        }
    }
}
