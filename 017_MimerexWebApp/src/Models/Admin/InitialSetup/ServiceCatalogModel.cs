/*
 * Service catalog setup section listing root sections, which stay empty unless initialized.
 */
using System.Collections.Generic;
using Mimerex.WebApp.Shared.Enums;

namespace Mimerex.WebApp.Models.Admin.InitialSetup;

public class ServiceCatalogModel : InitialSetupSectionBaseModel
{
    public override InitialSetupSection SectionId => InitialSetupSection.ServiceCatalog;
    
    public IEnumerable<SectionListRecord> RootSections { get; init; } = Array.Empty<SectionListRecord>();
    
    public bool IsServiceCatalogDefault { get; set; } = false;

    /// <summary>
    /// A default service catalog counts as complete even without a stored Completed status.
    /// </summary>
    public override bool Completed => base.Completed || IsServiceCatalogDefault;
}
