/*
 * Holds a relation between two licenses for editing, as seen from one of the two licenses.
 * GetViewModel loads a stored relation and swaps its ends when needed, so the requested license
 * always appears as the source. GetShownRelationTypes builds the dropdown of relation types. Both
 * methods need the license service, so an instance made with the parameterless constructor must
 * first get it through SetSoftwareLicenseService.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.AM;
using Mimerex.WebApp.Models.AM.SoftwareLicenses;
using Mimerex.WebApp.Service.AM.Interfaces;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mimerex.WebApp.ViewModels
{
    public class EditLicRelationViewModel
    {
        /// <summary>
        /// Left null by the parameterless constructor; GetViewModel and GetShownRelationTypes both
        /// call through it.
        /// </summary>
        private ISoftwareLicenseService softwareLicenseService;

        public int LicenseId { get; set; }
        public string SourceLicenseName { get; set; }
        public int TargetLicenseId { get; set; }
        public string TargetLicenseName { get; set; }
        public int RelationTypeId { get; set; }
        public int? RelationId { get; set; }

        public EditLicRelationViewModel() { }
        public EditLicRelationViewModel(ISoftwareLicenseService licenseService)
        {
            softwareLicenseService = licenseService;
        }

        public EditLicRelationViewModel(int licenseId, string sourceLicenseName, ISoftwareLicenseService licenseService)
            : this(licenseService)
        {
            this.LicenseId = licenseId;
            this.SourceLicenseName = sourceLicenseName;
        }

        //Pokud je vratili en viewModel bez LicenseId a dalsich parametru je zapotrebi ty vlastnosti nasetovat pomoci teto metody
        public EditLicRelationViewModel GetViewModel(int licenseId, int? relationId)
        {
            EditLicRelationViewModel editLicRelationVm = new EditLicRelationViewModel(softwareLicenseService);

            // relationId must have a value here, because .Value is read without a check.
            LicHistRelation licHistRelation = softwareLicenseService.GetRelation(relationId.Value);
            // reverse is true when the caller looks at the relation from its end side rather than
            // its begin side.
            bool reverse = licenseId != licHistRelation.BeginLicHistId;

            string licenseName = new SoftwareLicenseModel().GetById(licHistRelation.BeginLicHistId, softwareLicenseService, false).LicenseName;
            string targetLicenseName = new SoftwareLicenseModel().GetById(licHistRelation.EndLicHistId, softwareLicenseService, false).LicenseName;

            editLicRelationVm.SourceLicenseName = reverse ? targetLicenseName : licenseName;
            editLicRelationVm.TargetLicenseName = reverse ? licenseName : targetLicenseName;
            editLicRelationVm.LicenseId = reverse ? licHistRelation.EndLicHistId : licHistRelation.BeginLicHistId;
            editLicRelationVm.TargetLicenseId = reverse ? licHistRelation.BeginLicHistId : licHistRelation.EndLicHistId;
            // When the relation is seen from the other end, its type id is negated so that one
            // stored type can stand for both directions. Example: Begin=5, End=9, type 3, called
            // with licenseId 9 gives LicenseId 9, TargetLicenseId 5 and RelationTypeId -3.
            editLicRelationVm.RelationTypeId = reverse ? -licHistRelation.LicHistRelationTypeId : licHistRelation.LicHistRelationTypeId;

            editLicRelationVm.RelationId = relationId;

            return editLicRelationVm;
        }

        public void SetSoftwareLicenseService(ISoftwareLicenseService licenseService)
        {
            softwareLicenseService = licenseService;
        }

        public IEnumerable<SelectListItem> GetShownRelationTypes(int selected)
        {
            List<SelectListItem> selectList = new List<SelectListItem>();
            IEnumerable<LicenseRelationTypesModel> types = softwareLicenseService.GetSeparateRelationTypes();

            // Only the type whose id equals selected is marked as selected; if none matches,
            // nothing is preselected.
            selectList.AddRange(types.Select(relationType => new SelectListItem
            {
                Selected = relationType.RelationTypeId == selected,
                Value = relationType.RelationTypeId.ToString(),
                Text = relationType.RelationName
            }));

            return selectList;
        }
    }
}
