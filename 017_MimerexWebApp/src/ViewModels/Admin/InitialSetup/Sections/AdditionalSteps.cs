/*
 * View model for the additional-steps section of initial setup, exposing localized text with a
 * help link inserted.
 */
namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup.Sections;

using Resources;

public class AdditionalSteps
{
    public string Text => string.Format(Localization.InitialSetup_AdditionalSteps_Text, Infrastructure.Help.GetUrl("ui/administration/initial-setup/additional-steps"));
}
