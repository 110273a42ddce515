/*
 * Setup section for additional steps, carrying the tenant count from its model; it keeps the
 * base's empty link list.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Admin.InitialSetup;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Shared.Enums;

namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup.Sections;

public class AdditionalStepsSectionViewModel : InitialSetupSectionViewModel
{
    public AdditionalStepsSectionViewModel(AdditionalStepsModel model, string statusJson) : base(
        model,
        statusJson)
    {
        NumberOfTenants = model.NumberOfTenants;
    }

    public override InitialSetupSection Id => InitialSetupSection.AdditionalSteps;
    public override string Title => Localization.AdditionalSteps;
    public override string Documentation => Help.GetUrl("ui/administration/initial-setup/additional-steps");
    public override string Description => Localization.InitialSetup_AdditionalSteps_Description;
    public override uint EstimatedTime => 10;
    public int NumberOfTenants { get; set; }

    public override bool Completed()
    {
        return Status == InitialSetupStatus.Completed;
    }
}
