/*
 * Setup section for outbound and, where applicable, inbound email: the constructor copies the
 * mailbox and application credential fields from the model and builds its settings links. Title,
 * Description and the link list all depend on ActivationHelper's activation flags as read when
 * each is evaluated; the links are built once in the constructor, while Title and Description are
 * recomputed on every read.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Admin.InitialSetup;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Shared.Enums;

namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup.Sections;

public class OutboundInboundEmailsSectionViewModel : InitialSetupSectionViewModel
{
    /// <summary>
    /// True only when IsAmActivated is set and IsSdActivated is not; with both or neither, the
    /// inbound-and-outbound texts are used.
    /// </summary>
    private static bool OnlyAmActivated => ActivationHelper.IsAmActivated && !ActivationHelper.IsSdActivated;

    public OutboundInboundEmailsSectionViewModel(OutboundInboundEmailsModel model, string statusJson) : base(
        model,
        statusJson)
    {
        ConfiguredElsewhere = model.ConfiguredElsewhere;
        ApplicationClientId = model.ApplicationClientId;
        ApplicationTenantId = model.ApplicationTenantId;
        ClientSecret = model.ClientSecret;
        MailboxAddress = model.MailboxAddress;
        OutboundAddress = model.OutboundAddress;
        LoadIntoServiceId = model.LoadIntoServiceId;
        AdditionalSettingsLinks = BuildAdditionalSettingsLinks();
    }

    public override InitialSetupSection Id => InitialSetupSection.OutboundInboundEmails;
    public override string Title => OnlyAmActivated ? Localization.OutboundEmails : Localization.OutboundInboundEmails;
    public override string Documentation => Help.GetUrl("ui/administration/initial-setup/emails");
    public override string Description =>
        OnlyAmActivated ? Localization.InitialSetup_OutboundEmails_Description : Localization.InitialSetup_OutboundInboundEmails_Description;

    public override uint EstimatedTime => 20;
    public bool ConfiguredElsewhere { get; init; }
    public string ApplicationClientId { get; init; }
    public string ApplicationTenantId { get; init; }
    public string ClientSecret { get; init; }
    public string MailboxAddress { get; init; }
    public string OutboundAddress { get; init; }
    public int LoadIntoServiceId { get; init; }
    public override IReadOnlyList<InitialSetupLinksViewModel> AdditionalSettingsLinks { get; }

    /// <summary>
    /// The outbound-mail settings link is always present; a second link to service sections is
    /// added only when IsSdActivated is true, so the list has one or two entries.
    /// </summary>
    private static IReadOnlyList<InitialSetupLinksViewModel> BuildAdditionalSettingsLinks()
    {
        var isSdActivated = ActivationHelper.IsSdActivated;
        var links = new List<InitialSetupLinksViewModel>
        {
            new (

                "SendingMessages",
                "Settings",
                Localization.OutboundEmails,
                Localization.Administration + " - " + Localization.Settings + " - "),
        };

        if (isSdActivated)
        {
            // Five strings bind to the LinkName/Path/Suffix constructor, so the service-desk
            // breadcrumb goes to Path and the trailing service-and-edit text to Suffix.
            links.Add(new InitialSetupLinksViewModel(
                "Index",
                "Sections",
                Localization.Services,
                Localization.Administration + " - " + Localization.ServiceDesk + " - ",
                " - " + Localization.Service + " - " + Localization.EditProperty));
        }

        return links;
    }
}
