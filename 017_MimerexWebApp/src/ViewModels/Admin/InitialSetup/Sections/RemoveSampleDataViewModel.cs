/*
 * An initial setup section for removing sample data. It counts as done only when its status is
 * Completed. It also exposes a list of links to index pages, whose entries and order depend on
 * which products are activated.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Admin.InitialSetup;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Shared.Enums;
using System.Collections.Generic;

namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup.Sections
{
    public class RemoveSampleDataViewModel : InitialSetupSectionViewModel
    {
        /// <summary>
        /// The initializer runs once for each instance while it is constructed, so the activation
        /// flags are read at that point, and later changes are not reflected in an existing
        /// instance.
        /// </summary>
        public IReadOnlyList<InitialSetupLinksViewModel> SampleDataLinks { get; } = BuildSampleDataLinks();

        public RemoveSampleDataViewModel(RemoveSampleDataModel model, string statusJson) : base(model, statusJson) { }

        public override InitialSetupSection Id => InitialSetupSection.RemoveSampleData;

        public override string Title => Localization.RemoveSampleData;

        public override string Description => Localization.InitialSetup_RemoveSampleData_Description;

        public override string Documentation => Help.GetUrl("ui/administration/initial-setup/sample-data");

        /// <summary>
        /// The estimate is 2, in whatever unit the base class uses for EstimatedTime.
        /// </summary>
        public override uint EstimatedTime => 2;

        /// <summary>
        /// Any status other than Completed, including one that is in progress, returns false.
        /// </summary>
        public override bool Completed()
        {
            return Status == InitialSetupStatus.Completed;
        }

        private static IReadOnlyList<InitialSetupLinksViewModel> BuildSampleDataLinks()
        {
            var links = new List<InitialSetupLinksViewModel>();

            // Reading both flags once keeps every check below consistent with a single snapshot.
            bool isServiceDeskActivated = ActivationHelper.IsSdActivated;
            bool isAssetManagementActivated = ActivationHelper.IsAmActivated;

            // The list order is the insertion order. Service Desk alone gives Tickets,
            // KnowledgeBase, News, TicketTemplates, Users, Groups and Organizations, which is 7
            // links. Asset Management alone gives Objects, SoftwareLicenses, Users, Groups and
            // Organizations, which is 5. Both give 9, and neither gives 3.
            if (isServiceDeskActivated)
            {
                links.Add(new InitialSetupLinksViewModel(
                    action: "Index",
                    controller: "Tickets",
                    linkName: Localization.Tickets,
                    path: null
                ));
            }

            if (isAssetManagementActivated)
            {
                links.Add(new InitialSetupLinksViewModel(
                    action: "Index",
                    controller: "Objects",
                    linkName: Localization.Objects,
                    path: null
                ));
            }

            // The separate checks keep Objects between Tickets and KnowledgeBase. Merging the
            // Service Desk blocks would change the order.
            if (isServiceDeskActivated)
            {
                links.Add(new InitialSetupLinksViewModel(
                    action: "Index",
                    controller: "KnowledgeBase",
                    linkName: Localization.KnowledgeBase,
                    path: null
                ));
            }

            if (isServiceDeskActivated)
            {
                links.Add(new InitialSetupLinksViewModel(
                    action: "Index",
                    controller: "News",
                    linkName: Localization.News,
                    path: null
                ));
            }

            if (isServiceDeskActivated)
            {
                links.Add(new InitialSetupLinksViewModel(
                    action: "Index",
                    controller: "TicketTemplates",
                    linkName: Localization.TicketTemplates,
                    path: null
                ));
            }

            if (isAssetManagementActivated)
            {
                // The path is a prefix ending in " - " that is placed before the link name, such
                // as the localized "Software - ". It is null for links that have no parent area.
                links.Add(new InitialSetupLinksViewModel(
                    action: "Index",
                    controller: "SoftwareLicenses",
                    linkName: Localization.SoftwareLicenses,
                    path: $"{Localization.Software} - "
                ));
            }

            // These three administration links are added whatever is activated.
            links.Add(new InitialSetupLinksViewModel(
                action: "Index",
                controller: "Users",
                linkName: Localization.Users,
                path: $"{Localization.Administration} - "
            ));

            links.Add(new InitialSetupLinksViewModel(
                action: "Index",
                controller: "Groups",
                linkName: Localization.Groups,
                path: $"{Localization.Administration} - "
            ));

            links.Add(new InitialSetupLinksViewModel(
                action: "Index",
                controller: "Organizations",
                linkName: Localization.Organizations,
                path: $"{Localization.Administration} - "
            ));

            return links;
        }
    }
}
