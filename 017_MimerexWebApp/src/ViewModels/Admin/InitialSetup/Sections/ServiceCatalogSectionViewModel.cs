/*
 * An initial setup section for the service catalogue. It copies the root sections and the
 * default-catalogue flag from its model into init-only properties. Unlike the reporting and sample
 * data sections, it does not override Completed.
 */
using System.Collections.Generic;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.InitialSetup;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Shared.Enums;
using System.Text.Json;

namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup.Sections
{
    public class ServiceCatalogSectionViewModel : InitialSetupSectionViewModel
    {
        public ServiceCatalogSectionViewModel(ServiceCatalogModel model, string statusJson) : base(model, statusJson)
        {
            // This keeps a reference to the model's sequence; the items are not copied.
            RootSections = model.RootSections;
            IsServiceCatalogDefault = model.IsServiceCatalogDefault;
        }

        public override InitialSetupSection Id => InitialSetupSection.ServiceCatalog;

        public override string Title => Localization.ServiceCatalogue;

        public override string Documentation => Help.GetUrl("ui/administration/initial-setup/service-catalog");

        public override string Description => Localization.InitialSetup_ServiceCatalog_Description;

        /// <summary>
        /// The estimate is 5, in the unit the base class uses for EstimatedTime.
        /// </summary>
        public override uint EstimatedTime => 5;

        public IEnumerable<SectionListRecord> RootSections { get; init; }

        public bool IsServiceCatalogDefault { get; init; }
    }
}
