/*
 * An initial setup section for reporting. It copies the tenant count from its model and counts as
 * done only when its status is Completed.
 */
using System.Text.Json;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Admin.InitialSetup;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Shared.Enums;

namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup.Sections
{
    public class ReportingViewModel : InitialSetupSectionViewModel
    {
        public ReportingViewModel(ReportingModel model, string statusJson) : base(model, statusJson)
        {
            // The count is copied once at construction and can be overwritten later through its
            // setter.
            NumberOfTenants = model.NumberOfTenants;
        }

        public override InitialSetupSection Id => InitialSetupSection.Reporting;

        public override string Title => Localization.Reporting;

        public override string Documentation => Help.GetUrl("ui/administration/initial-setup/additional-steps");

        public override string Description => Localization.InitialSetup_Reporting_Description;

        /// <summary>
        /// The estimate is 5, in the unit the base class uses for EstimatedTime.
        /// </summary>
        public override uint EstimatedTime => 5;

        public int NumberOfTenants { get; set; }

        public override bool Completed()
        {
            return Status == InitialSetupStatus.Completed;
        }
    }
}
