/*
 * Adds a sections grid to the SLA rights model. The constructor builds it after the base
 * constructor runs, passing false to SlasSectionsList.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Common;
using Dapper;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.Models.Slas
{
    public class EditSlaRightsUserOrRoleModel : EditSlaRightsModel
    {       
        public SlasSectionsList sectionsGrid { get; set; }
        public EditSlaRightsUserOrRoleModel() : base()
        {
            this.sectionsGrid = new SlasSectionsList(false);
        }
    }
}
